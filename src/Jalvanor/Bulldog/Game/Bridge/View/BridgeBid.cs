/*
 * Holds one contract bid for the bridge auction as a component: trick level, suit, button value,
 * doubled or redoubled state and the bidding player. The button label key and arguments read and
 * write straight through to LTMPButton. ToCobraObject writes every field to a CobraObject.
 * FromCobraObject reads back the trick, suit, value, both flags and the player.
 */
namespace JalvaNor.Bulldog.Game.Bridge.View
{
	using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
	using JalvaNor.Cobra.Core.Model;
	using JalvaNor.Cobra.Game.Model;
	using JalvaNor.Cobra.Core.Service;
	using Jalvanor.Thylacine.Commons.View;

    public class BridgeBid : IBridgeBid
    {
        public int Trick;
		public SUIT Suit;

        bool _isDoubled;
        bool _isRedoubled;
        public int ButtonValue;

        public LocalizedTextMeshProButton LTMPButton;

        public BridgeBid() {}
        
        CobraPlayer player;

        /// <summary>
        /// Runs the parameterless constructor first, then fills the fields from data through
        /// FromCobraObject.
        /// </summary>
        public BridgeBid(CobraObject data, Services services) : this()
        {
            FromCobraObject(data, services);
        }

        /// <summary>
        /// Marks a double only when the bid is neither doubled nor redoubled, so a repeated call or
        /// a call after a redouble changes nothing.
        /// </summary>
        public void Doubled()
        {
            if (!_isDoubled && !_isRedoubled)
            {
                _isDoubled = true;
            }
        }

        public bool IsDoubled
        {
            get { return _isDoubled; }
        }

        public bool IsRedoubled
        {
            get { return _isRedoubled; }
        }

        /// <summary>
        /// Moves from doubled to redoubled and clears the doubled flag, so these two methods never
        /// leave both flags set; without a prior double the call does nothing.
        /// </summary>
        public void ReDoubled()
        {
            if (_isDoubled && !_isRedoubled)
            {
                _isRedoubled = true;
                _isDoubled = false;
            }
        }

        #region ABSTRACT IMPLEMENTATION

        public override CobraPlayer Player
        {
            get
            {
                return player; 
            }
            set
            {
                player = value;
            }
        }

        public string ButtonTextKey
        {
            get
            {
                return LTMPButton.Key;
            }
            set
            {
                LTMPButton.Key = value;
            }
        }

        public string[] ButtonArgs
        {
            get
            {
                return LTMPButton.Args;
            }
            set
            {
                LTMPButton.Args = value;
            }
        }

        public override CobraObject ToCobraObject()
        {
            CobraObject cObj = new CobraObject();
            cObj.Put("trick", Trick);
            // Suit is stored as its integer value and cast back to SUIT in FromCobraObject.
            cObj.Put("suit", (int)Suit);
            cObj.Put("value", ButtonValue);
            cObj.Put("buttonkey", ButtonTextKey);
            cObj.Put("buttonargs", ButtonArgs);
            cObj.Put("doubled", _isDoubled);
            cObj.Put("redoubled", _isRedoubled);

            cObj.Put("player", Player.ToCobraObject());
            return cObj;
        }
        
        public override void FromCobraObject(CobraObject o, Services services)
        {
			Trick = o.GetInt("trick");
            Suit = (SUIT)o.GetInt("suit");
            ButtonValue = o.GetInt("value");
            _isDoubled = o.GetBool("doubled");
            _isRedoubled = o.GetBool("redoubled");
            
            // A new CobraPlayer is built from the nested object each time the bid is loaded.
            Player = new CobraPlayer(o.GetObject("player"), services);
        }

        #endregion
    }
}
