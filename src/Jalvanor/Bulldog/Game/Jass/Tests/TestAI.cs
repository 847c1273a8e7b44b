/*
 * Defines a Jass test named "Test AI" on the shared test base, and its test step performs no
 * actions when run.
 */
using System;
using JalvaNor.Bulldog.Game.Jass.Manager;
using JalvaNor.Bulldog.Game.Klaverjassen.AI;
using JalvaNor.Bulldog.Game.Klaverjassen.Tests;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;
using Random = UnityEngine.Random;

namespace JalvaNor.Bulldog.Game.Jass.Tests
{
    public class TestAI : TestBase
    {
        /// <summary>
        /// Passes the game manager and the display name "Test AI" to TestBase.
        /// </summary>
        public TestAI(JassGameManager testGameManager) : base(testGameManager, "Test AI")
        {
        }

        protected override void Test()
        {

        }
    }
}
