/*
 * Passes the given manager and the name "Test AI" to TestBase; the overridden Test body is empty.
 */
using UnityEngine;
using JalvaNor.Bulldog.Game.Klaverjassen.Manager;

namespace JalvaNor.Bulldog.Game.Klaverjassen.Tests
{
    public class TestAI : TestBase
    {
        public TestAI(KlaverjassenGameManager testGameManager) : base(testGameManager, "Test AI")
        {

        }

        protected override void Test()
        {
        }
    }
}
