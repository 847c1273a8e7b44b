/*
 * Pairs a multiplayer event type with a string-keyed parameter dictionary, exposed read-only as
 * Type and Params.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace JalvaNor.Cobra.Core.Service {
    public class MultiplayerEventArgs
    {
		private MultiplayerEventType type;
		private Dictionary<string,object> args;
		
		public MultiplayerEventArgs(MultiplayerEventType type, Dictionary<string,object> args){
			this.type = type;
			this.args = args;
		}

		/// <summary>
		/// Supplies an empty dictionary, so Params is non-null when no arguments are given.
		/// </summary>
		public MultiplayerEventArgs(MultiplayerEventType type) : this(type, new Dictionary<string,object>()) {
		}
        public MultiplayerEventType Type
        {
			get {
				return type;
			}
        }

        public Dictionary<string,object> Params
        {
			get {
				return args;
			}
        }

    }
}
