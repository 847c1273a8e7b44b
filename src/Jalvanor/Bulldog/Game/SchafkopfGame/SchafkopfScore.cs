/*
 * Overrides Start with an empty body, so the base Start logic never runs.
 */
using UnityEngine;
using JalvaNor.Bulldog.Game.Schafkopf;
using Jalvanor.Thylacine.Commons.Managers;

namespace JalvaNor.Bulldog.Game.SchafkopfGame
{
    public class SchafkopfScore : BaseScore
    {
        protected override void Start()
        {
        }
    }
}
