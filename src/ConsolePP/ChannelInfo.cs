using System;

using UnityEngine;


namespace ConsolePP
{
    /// <summary>
    /// Represents a log channel on the log console window.
    /// </summary>
    [Serializable]
    public class ChannelInfo
    {
        /// <summary>
        /// Creates a new log channel info instance with random color.
        /// </summary>
        /// <param name="n">The channel name.</param>
        public ChannelInfo(string n)
            : this(n, GeneralUtil.RandomColor())
        {
            // Do nothing
        }
        
        /// <summary>
        /// The channel name.
        /// </summary>
        public string name = string.Empty;

        /// <summary>
        /// Indicates if the log channel is enabled.
        /// </summary>
        public bool enabled = true;

        /// <summary>
        /// The color used to display the logs. 
        /// </summary>
        public Color color = Color.white;

        /// <summary>
        /// Initializes a new instance of the ChannelInfo class.
        /// </summary>
        /// <param name="n">The channel name.</param>
        /// <param name="c">The device log color.</param>
        public ChannelInfo(string n, Color c)
        {
            // Neither constructor sets enabled, so every new instance starts enabled, copies
            // included.
            name = n;
            color = c;
        }

        /// <summary>
        /// Initializes a new instance of the ChannelInfo class as a copy of another instance.
        /// </summary>
        /// <param name="c">A log channel info to be copied into the new instance.</param>
        public ChannelInfo(ChannelInfo c)
            : this(c.name, c.color)
        {
            // Do nothing
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current log channel info instance.
        /// </summary>
        /// <param name="obj">A <see cref="System.Object">Object</see> that represents the log channel info to compare to current one.</param>
        /// <returns>Returns <c>true</c> if the objects are equals, <c>false</c> otherwise.</returns>
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // If parameter cannot be cast to ChannelInfo return false.
            ChannelInfo ci = obj as ChannelInfo;
            if (ci == null)
            {
                return false;
            }

            // Return true if the fields match.
            return name == ci.name;
        }

        /// <summary>
        /// Determines whether the specified log channel info instance is equal to the current log channel info instance.
        /// </summary>
        /// <param name="ci">A <see cref="ChannelInfo">Channel Info</see> instance to compare with current one.</param>
        /// <returns>Returns <c>true</c> if the objects are equals, <c>false</c> otherwise.</returns>
        public bool Equals(ChannelInfo ci)
        {
            // If parameter is null return false.
            if (ci == null)
            {
                return false;
            }

            // Return true if the fields match.
            return name == ci.name;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Object">ChannelInfo</see>.</returns>
        public override int GetHashCode()
        {
            // Equality and hash use only the name: channels with the same name but a different
            // colour or enabled flag are equal and share a slot in a set or dictionary. A null
            // name throws here.
            return name.GetHashCode();
        }
    }
}
