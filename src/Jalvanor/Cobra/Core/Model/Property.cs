/*
 * Pairs a key with a value and a type tag. Each typed constructor sets the tag from the overload
 * chosen, and the typed accessors cast the stored object back. The tag is never compared with the
 * accessor used, so reading with the wrong accessor throws InvalidCastException.
 */
using System;

namespace JalvaNor.Cobra.Core.Model {
	public class Property {
		private PropertyType type;
		private string key;
		private Object value;

		public Property (PropertyType type, string key, Object value) {
			this.type = type;
			this.key = key;
			this.value = value;
		}

		/// <summary>
		/// The overload decides the tag at compile time, so new Property("n", 5) is tagged INT. The
		/// three-argument constructor leaves the tag entirely to the caller.
		/// </summary>
		public Property (string key, int value) : this(PropertyType.INT, key, value) {
		}

		public Property (string key, int[] value) : this(PropertyType.INT_ARRAY, key, value) {
		}

		public Property (string key, string value) : this(PropertyType.STRING, key, value) {
		}

		public Property (string key, string[] value) : this(PropertyType.STRING_ARRAY, key, value) {
		}

		public Property (string key, double value) : this(PropertyType.DOUBLE, key, value) {
		}

		public Property (string key, bool value) : this(PropertyType.BOOL, key, value) {
		}

		public Property (string key, CobraObject value) : this(PropertyType.OBJECT, key, value) {
		}

		public Property (string key, CobraObject[] value) : this(PropertyType.OBJECT_ARRAY, key, value) {
		}

		public PropertyType Type {
			get {
				return type;
			}
		}

		public string Key {
			get {
				return key;
			}
		}

		public Object Value {
			get {
				return value;
			}
		}

		/// <summary>
		/// Unboxing needs the exact stored type, so a double stored through the double constructor
		/// throws here instead of converting.
		/// </summary>
		public int IntValue {
			get {
				return (int)this.value;
			}
		}

		public int[] IntArrayValue {
			get {
				return (int[])this.value;
			}
		}

		public string StringValue {
			get {
				return (string)this.value;
			}
		}

		public string[] StringArrayValue {
			get {
				return (string[])this.value;
			}
		}

		public double DoubleValue {
			get {
				return (double)this.value;
			}
		}

		public bool BoolValue {
			get {
				return (bool)this.value;
			}
		}

		public CobraObject ObjectValue {
			get {
				return (CobraObject)this.value;
			}
		}
                
		public CobraObject[] ObjectArrayValue {
			get {
				return (CobraObject[])this.value;
			}
		}

		/// <summary>
		/// The tag travels with the value so that callers can pick the matching accessor before
		/// casting.
		/// </summary>
		public enum PropertyType {
			INT = 0,
			INT_ARRAY = 1,
			STRING = 2,
			STRING_ARRAY = 3,
			DOUBLE = 4,
			BOOL = 5,
			OBJECT = 6,
			OBJECT_ARRAY = 7,
		}
	}
}
