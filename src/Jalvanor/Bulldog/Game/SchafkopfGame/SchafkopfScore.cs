using JalvaNor.Cobra.Game.Model.Action.Event;
using JalvaNor.Bulldog.Sound;
using UnityEngine;
using Jalvanor.Thylacine.Commons.Toolbox.Serializable;
using JalvaNor.Bulldog.Game.MauMau;
using JalvaNor.Bulldog.Commons.Managers;
using JalvaNor.Bulldog.Schafkopf.Controller;
using JalvaNor.Bulldog.Game.Schafkopf;
using JalvaNor.Bulldog.Schafkopf.Model;
using JalvaNor.Bulldog.Events.Game;
using Jalvanor.Thylacine.Commons.Managers;
using JalvaNor.Bulldog.Managers;

namespace JalvaNor.Bulldog.Game.SchafkopfGame
{
    public class SchafkopfScore : BaseScore
    {
        /// <summary>
        /// Overrides the base Start with an empty body, so nothing from the base Start runs for
        /// this score.
        /// </summary>
        protected override void Start()
        {
        }
    }
}
