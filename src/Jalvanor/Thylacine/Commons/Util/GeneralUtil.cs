/*
 * Stateless extension and static helpers. They cover string escaping, unescaping, clipping and
 * hex-color parsing, list shuffling and push/pop at either end, and camera layer-mask toggles.
 * They also cover transform snapshots, single-axis position setters, bounding rectangles of object
 * hierarchies, pixel/world unit conversion through the main camera and its tk2dCamera, and raycast
 * picking sorted by depth. Methods interact only through overload chains: shorter overloads fill
 * in defaults and forward to the longest one, and Component/Transform/tk2dCamera variants forward
 * to the GameObject or Camera variant. The unit conversions return 0 without a main camera, while
 * the picking methods need one to exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Jalvanor.Thylacine.Commons.View;
using UnityEngine;
using System.Text;

namespace Jalvanor.Thylacine.Commons.Util
{
    static public class GeneralUtil
    {
        public static string ToLiteral(this string input)
        {
            StringBuilder literal = new StringBuilder(input.Length);
            foreach (var c in input)
            {
                switch (c)
                {
                    case '\'': literal.Append(@"\'"); break;
                    case '\"': literal.Append(@"\"""); break;
                    case '\\': literal.Append(@"\\"); break;
                    case '\0': literal.Append(@"\0"); break;
                    case '\a': literal.Append(@"\a"); break;
                    case '\b': literal.Append(@"\b"); break;
                    case '\f': literal.Append(@"\f"); break;
                    case '\n': literal.Append(@"\n"); break;
                    case '\r': literal.Append(@"\r"); break;
                    case '\t': literal.Append(@"\t"); break;
                    case '\v': literal.Append(@"\v"); break;
                    default:
                        // ASCII printable character
                        if (c >= 0x20 && c <= 0x7e)
                        {
                            literal.Append(c);
                        }
                        // As UTF16 escaped character
                        else
                        {
                            literal.Append(@"\u");
                            // The "x4" format pads to four hex digits, which covers every UTF-16
                            // code unit; a character outside the basic plane arrives here as two
                            // surrogates and each is escaped separately.
                            literal.Append(((int)c).ToString("x4"));
                        }
                        break;
                }
            }
            return literal.ToString();
        }

        public static string FromLiteral(this string input)
        {
            String _tmp_input = input;
            Dictionary<string, string> _normally_unescaped_characters = new Dictionary<string, string>()
            {
                {"\\\\", "\\"},
                {"\\0", "\0"},
                {"\\a", "\a"},
                {"\\b", "\b"},
                {"\\f", "\f"},
                {"\\n", "\n"},
                {"\\r", "\r"},
                {"\\t", "\t"},
                {"\\v", "\v"},
                {"\\'", "'"},
                {"\\\"", "\""}
            };

            // Without the Singleline option '.' does not match a newline, so a backslash directly
            // before a newline is left in place.
            _tmp_input = Regex.Replace(_tmp_input, @"\\(u[0-9a-fA-F]{4}|.)", m =>
            {
                string tmp_value;
                if (_normally_unescaped_characters.TryGetValue(m.Value, out tmp_value)) return tmp_value;
                if (m.Value.Length == 6) return ((char)Convert.ToInt32(m.Value.Substring(2), 16)).ToString();
                return m.Value;
            });

            return (_tmp_input);

        }

        /// <summary>
        /// Shuffles in place with Fisher-Yates, drawing indices from a cryptographic generator
        /// instead of System.Random; lists with 0 or 1 items are left untouched.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list) 
        {
            RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
            int n = list.Count;
            while (n > 1) {
                byte[] box = new byte[4];
                // Rejection sampling keeps the modulo below unbiased: only values under the
                // largest multiple of n that fits in 32 bits are accepted. For n = 3 the limit is
                // 3 * 1431655765 = 4294967295, so only that single value is redrawn and the rest
                // spread evenly over 0..2.
                do provider.GetBytes(box);
                while (!(BitConverter.ToUInt32(box, 0) < n * (UInt32.MaxValue / n)));
                // k lies in 0..n-1 before n is decremented, so after n-- the swap partner is the
                // last unshuffled slot n, and k may equal it, leaving that element in place.
                int k = (int)(BitConverter.ToUInt32(box, 0) % n);
                n--;
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// The same Fisher-Yates walk, but with a caller-supplied System.Random, so a seeded
        /// generator gives a repeatable order.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, System.Random rnd) 
        {
            int n = list.Count;
            while (n > 1) {
                n--;
                // Next(n + 1) returns 0..n inclusive, so the element at n may stay where it is.
                int k = rnd.Next (n + 1);
                T value = list [k];
                list [k] = list [n];
                list [n] = value;
            }
        }

        /// <summary>
        /// Picks an element using Unity's global random state; the int overload of Random.Range
        /// excludes its upper bound, keeping the index within 0..Count-1. An empty list yields
        /// default(T) instead of an error.
        /// </summary>
        public static T GetRandom<T>(this IList<T> list) 
        {
            if(list.Count>0)
            {
                return (list[UnityEngine.Random.Range(0,list.Count)]);
            }
            return(default(T));
        }

        /// <summary>
        /// Removes and returns the first element; the list must not be empty. For a List&lt;T&gt;,
        /// removing index 0 shifts every remaining element, so the cost grows with the count.
        /// </summary>
        public static T PopFront<T>(this IList<T> list) 
        {
            T res = list[0];
            list.RemoveAt(0);
            return(res);
        }

        public static void PushFront<T>(this IList<T> list, T item) 
        {
            list.Insert(0,item);
        }

        /// <summary>
        /// Removes and returns the last element; the list must not be empty.
        /// </summary>
        public static T PopBack<T>(this IList<T> list) 
        {
            T res = list[list.Count-1];
            list.RemoveAt(list.Count-1);
            return(res);
        }

        public static void PushBack<T>(this IList<T> list, T item) 
        {
            list.Add(item);
        }

        /// <summary>
        /// The LayerMask's integer value is taken as a layer number and shifted into a single bit,
        /// so a value of 8 sets bit 8 (256) of cullingMask. OR turns that bit on and leaves the
        /// other layers as they were.
        /// </summary>
        public static void ShowMask(this Camera cam, LayerMask lm)
        {
            cam.cullingMask |= 1<<((int)lm);
        }

        public static void HideMask(this Camera cam, LayerMask lm)
        {
            // AND with the inverted bit clears only that layer.
            cam.cullingMask &= ~(1<<((int)lm));
        }

        public static void ToggleMask(this Camera cam, LayerMask lm)
        {
            // XOR flips that layer's visibility on each call.
            cam.cullingMask ^= 1<<((int)lm);
        }

        /// <summary>
        /// The tk2dCamera overloads forward to the Unity Camera on the same GameObject.
        /// </summary>
        public static void ShowMask(this tk2dCamera cam, LayerMask lm)
        {
            ShowMask(cam.GetComponent<Camera>(),lm);
        }

        public static void HideMask(this tk2dCamera cam, LayerMask lm)
        {
            HideMask(cam.GetComponent<Camera>(),lm);
        }

        public static void ToggleMask(this tk2dCamera cam, LayerMask lm)
        {
            ToggleMask(cam.GetComponent<Camera>(),lm);
        }        

        /// <summary>
        /// Returns the first tk2dCameraAnchor on the camera's object or below it whose AnchorPoint
        /// equals the requested anchor, or null when none matches. The argument-less
        /// GetComponentsInChildren skips inactive objects, so a disabled anchor is not found.
        /// </summary>
        public static tk2dCameraAnchor GetAnchor(this tk2dCamera cam, tk2dBaseSprite.Anchor anchor)
        {
            tk2dCameraAnchor[] all_anchors = cam.GetComponentsInChildren<tk2dCameraAnchor>();
            for(int i=0; i<all_anchors.Length; i++) if(all_anchors[i].AnchorPoint == anchor) return(all_anchors[i]);
            return(null);
        }

        /// <summary>
        /// Returns the same TransformData snapshot as ToData; no new Transform is created.
        /// </summary>
        public static TransformData Clone(this Transform transform)
        {
            return(ToData(transform));
        }

        /// <summary>
        /// Captures world and local position, rotation and scale plus the parent reference.
        /// lossyScale is recorded, but FromData cannot write it back because Transform exposes it
        /// read-only.
        /// </summary>
        public static TransformData ToData(this Transform transform)
        {
            return(new TransformData
            {
                position = transform.position, 
                lossyScale = transform.lossyScale,
                rotation = transform.rotation, 
                localPosition = transform.localPosition, 
                localScale = transform.localScale, 
                localRotation = transform.localRotation, 
                parent = transform.parent
            });
        }
        
        /// <summary>
        /// Restores in a fixed order: world position and rotation first, then local position, scale
        /// and rotation, which overwrite them relative to the current parent, and finally the
        /// parent. Assigning Transform.parent keeps the world pose. So when td.parent differs from
        /// the current parent, the local values end up recomputed against the new parent rather
        /// than taken from td.
        /// </summary>
        public static void FromData(this Transform transform, ref TransformData td)
        {
            transform.position = td.position;
            transform.rotation = td.rotation;
            transform.localPosition = td.localPosition;
            transform.localScale = td.localScale;
            transform.localRotation = td.localRotation;
            transform.parent = td.parent;
        }

        public static void SetPosX(this Transform t, float x)
        {
            // Transform.position returns a copy, so the vector is rebuilt with one axis changed
            // and assigned back; the five sibling setters work the same way.
            Vector3 new_pos = t.position;
            t.position = new Vector3(x,new_pos.y,new_pos.z);
        }

        public static void SetPosY(this Transform t, float y)
        {
            Vector3 new_pos = t.position;
            t.position = new Vector3(new_pos.x,y,new_pos.z);
        }

        public static void SetPosZ(this Transform t, float z)
        {
            Vector3 new_pos = t.position;
            t.position = new Vector3(new_pos.x,new_pos.y,z);
        }

        public static void SetLocalPosX(this Transform t, float x)
        {
            Vector3 new_pos = t.localPosition;
            t.localPosition = new Vector3(x,new_pos.y,new_pos.z);
        }

        public static void SetLocalPosY(this Transform t, float y)
        {
            Vector3 new_pos = t.localPosition;
            t.localPosition = new Vector3(new_pos.x,y,new_pos.z);
        }

        public static void SetLocalPosZ(this Transform t, float z)
        {
            Vector3 new_pos = t.localPosition;
            t.localPosition = new Vector3(new_pos.x,new_pos.y,z);
        }

        /// <summary>
        /// These overloads default recursive, useMargins and useInactiveObjects to true and forward
        /// to the four-argument form.
        /// </summary>
        public static Vector4 GetDataRect( this GameObject go )
        {
            return( GetDataRect(go,true,true) );
        }

        public static Vector4 GetDataRect( this GameObject go, bool recursive )
        {
            return( GetDataRect(go,recursive,true) );
        }

        public static Vector4 GetDataRect( this GameObject go, bool recursive, bool useMargins )
        {
            return( GetDataRect(go,recursive,useMargins,true) );
        }

        /// <summary>
        /// Computes a 2D bounding rectangle packed as (left, top, right, bottom) in world units,
        /// with y growing upward. A camera returns its view from orthographicSize and aspect,
        /// ignoring children and margins; size 5 and aspect 1.6 at the origin give (-8, 5, 8, -5).
        /// Otherwise the renderer bounds are merged with every child's rectangle and then pushed
        /// outward by GameObjectMargins. Vector4.zero means nothing was found.
        /// </summary>
        public static Vector4 GetDataRect( this GameObject go, bool recursive, bool useMargins,bool useInactiveObjects )
        {            
            Vector4 rect = new Vector4(0,0,0,0);
            if(go.GetComponent<Camera>()!=null)
            {
                float size = go.GetComponent<Camera>().orthographicSize;
                float halfWidth = size*go.GetComponent<Camera>().aspect;
                rect.x = (go.transform.position.x - halfWidth);
                rect.y = (go.transform.position.y + size);
                rect.z = (go.transform.position.x + halfWidth);
                rect.w = (go.transform.position.y - size);
            }
            else if(useInactiveObjects || go.activeSelf)
            {
                if(go.GetComponent<Renderer>()!=null)
                {
                    Vector3 center = go.GetComponent<Renderer>().bounds.center;
                    // The renderer's bounds are projected onto x and y; the z extent is dropped.
                    rect = new Vector4( center.x - go.GetComponent<Renderer>().bounds.extents.x , go.GetComponent<Renderer>().bounds.center.y + go.GetComponent<Renderer>().bounds.extents.y , go.GetComponent<Renderer>().bounds.center.x + go.GetComponent<Renderer>().bounds.extents.x , go.GetComponent<Renderer>().bounds.center.y - go.GetComponent<Renderer>().bounds.extents.y );
                }
                if(recursive)
                {
                    for(int i=0;i<go.transform.childCount;i++)
                    {
                        Vector4 child_data = GetDataRect(go.transform.GetChild(i).gameObject,recursive,useMargins,useInactiveObjects);
                        // A zero child rectangle counts as empty and is skipped, and a still-zero
                        // parent rectangle adopts the first non-empty child as is. A real
                        // rectangle of exactly (0,0,0,0) cannot be told apart from nothing.
                        if(child_data!=Vector4.zero)
                        {
                            if(rect==Vector4.zero) rect = child_data;
                            else
                            {
                                // Union rule: the smallest left and bottom and the largest top and
                                // right win.
                                if(child_data.x < rect.x) rect.x = child_data.x;
                                if(child_data.y > rect.y) rect.y = child_data.y;
                                if(child_data.z > rect.z) rect.z = child_data.z;
                                if(child_data.w < rect.w) rect.w = child_data.w;
                            }
                        }
                    }
                }
                // Margins are applied after the children are merged, and also when the rectangle
                // is still zero. An object with only margins therefore yields a rectangle around
                // the origin.
                if(useMargins)
                {
                    GameObjectMargins margins = go.GetComponent<GameObjectMargins>();
                    if(margins!=null)
                    {
                        rect.x -= margins.MarginLeft;
                        rect.y += margins.MarginTop;
                        rect.z += margins.MarginRight;
                        rect.w -= margins.MarginBottom;
                    }
                }
            }
            return(rect);
        }

        /// <summary>
        /// Component-wise division; a zero component in d gives infinity or NaN on that axis, as
        /// with any float division, rather than an exception.
        /// </summary>
        public static Vector3 Divide(this Vector3 a, Vector3 d) 
        {
            Vector3 r;
            r.x = a.x / d.x;
            r.y = a.y / d.y;
            r.z = a.z / d.z;
            return r;
        }

        /// <summary>
        /// Truncates to at most maxLength characters; a zero or negative limit gives an empty
        /// string.
        /// </summary>
        public static string LimitLength(this string source, int maxLength)
        {
            if (maxLength <=0)
            {
                return string.Empty ;
            }

            if (source.Length <= maxLength)
            {
                return source;
            }
            return source.Substring(0,maxLength);
        }

        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty (s);
        }

        /// <summary>
        /// Also works on a null reference, since an extension method is a static call and
        /// string.IsNullOrEmpty accepts null.
        /// </summary>
        public static bool IsNotNullOrEmpty(this string s)
        {
            return !(s.IsNullOrEmpty ());
        }

        public static bool IsValidEmail(this string s)
        {
            const string pattern =
                @"\A[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\z";
            var reg = new Regex (pattern, RegexOptions.IgnoreCase);
            return reg.IsMatch(s);
        }

        public static string Clip(this string s, int maxVisibleChars)
        {
            return Clip (s, maxVisibleChars, false);
        }

        /// <summary>
        /// A positive maxVisibleChars keeps that many leading characters, a negative one keeps that
        /// many trailing characters, and zero gives an empty string. With ellipsis, "..." is added
        /// on the cut side only when something was cut: "abcdef" with 3 gives "abc...", with -3
        /// gives "...def", and with 6 or -6 it stays unchanged.
        /// </summary>
        public static string Clip(this string s, int maxVisibleChars, bool ellipsis)
        {
            string result = string.Empty;
            if (maxVisibleChars > 0)
            {
                result +=  s.Substring( 0 , Math.Min(s.Length, maxVisibleChars));
                if (ellipsis)
                {
                    result += ((s.Length - maxVisibleChars) <= 0 ? String.Empty : "...");    
                }
            }
            else if (maxVisibleChars < 0)
            {
                if (ellipsis)
                {
                    result += ((s.Length - Math.Abs(maxVisibleChars)) <= 0 ? String.Empty : "...");    
                }
                result += s.Substring(Math.Max(0,s.Length-Math.Abs(maxVisibleChars)));
            }

            return result;
        }

        /// <summary>
        /// Returns the last length characters, or the whole string when length is not smaller than
        /// it.
        /// </summary>
        public static string Last(this string s, int length)
        {
            if (length >= s.Length)
            {
                return s;
            }

            return s.Substring(s.Length - length);
        }

        /// <summary>
        /// Counts from startIndex to the end of the string.
        /// </summary>
        public static int Count(this string s, char match, int startIndex)
        {
            return Count(s.Substring(startIndex), match);
        }

        /// <summary>
        /// lastIndex is exclusive: in "a,b,c", counting ',' from 1 to 4 looks at ",b," and returns
        /// 2.
        /// </summary>
        public static int Count(this string s, char match, int startIndex, int lastIndex)
        {
            return Count(s.Substring(startIndex, lastIndex - startIndex), match);
        }

        public static int Count(this string s, char match)
        {
            int result = 0;
            foreach (char c in s)
            {
                if (c == match)
                {
                    result++;    
                }
            }

            return result;
        }



        // utility math function for converting pixel coordinates to world coordinates
        // (ASSUMES ORTHOGRAPHIC CAMERA)
        public static float PixelsToUnits(float pixels)
        {
            // The input is in the tk2dCamera's native-resolution pixels. The ratio compares the
            // screen's shorter side with the native size on that side: on a 1536-wide portrait
            // screen with native width 768 the ratio is 2, so 10 pixels become 20 screen pixels.
            // Their world length is measured along x from screen point (0,0). The main camera must
            // carry a tk2dCamera.
            if (Camera.main != null)
            {
                Vector3 zero = Camera.main.ScreenToWorldPoint(new Vector3(0, 0));
                float ratioScreenSpaceToGameSpace = Camera.main.pixelWidth <= Camera.main.pixelHeight
                ? (float)Camera.main.pixelWidth / (float)Camera.main.GetComponent<tk2dCamera>().nativeResolutionWidth
                : (float)Camera.main.pixelHeight / (float)Camera.main.GetComponent<tk2dCamera>().nativeResolutionHeight;
                return Camera.main.ScreenToWorldPoint(new Vector3(pixels * ratioScreenSpaceToGameSpace, 0, 0)).x - zero.x;
            } else
            {
                return 0;
            }
        }

        // if there is retina support going on
        public static float PixelsToUnits(float pixels, bool retina)
        {
            // With retina set, the input is halved before conversion.
            if (retina)
            {
                return PixelsToUnits(pixels / 2);
            }
            else
            {
                return PixelsToUnits(pixels);
            }
        }

        /// <summary>
        /// Divides units by the same shorter-side ratio, places the result on the world x axis, and
        /// returns its screen-x distance from the projection of the world origin; returns 0 without
        /// a main camera.
        /// </summary>
        public static float UnitsToPixels(float units)
        {
            if(Camera.main != null)
            {
                Vector3 zero = Camera.main.WorldToScreenPoint(Vector3.zero);
                float ratioScreenSpaceToGameSpace = Camera.main.pixelWidth <= Camera.main.pixelHeight
                ? (float)Camera.main.pixelWidth / (float)Camera.main.GetComponent<tk2dCamera>().nativeResolutionWidth
                : (float)Camera.main.pixelHeight / (float)Camera.main.GetComponent<tk2dCamera>().nativeResolutionHeight;
                return Camera.main.WorldToScreenPoint(new Vector3(units / ratioScreenSpaceToGameSpace, 0, 0)).x - zero.x;
            }
            return 0f;
        }

        public static float UnitsToPixels(float units, bool retina)
        {
            if (retina)
            {
                // Retina doubles the result, mirroring the halving in PixelsToUnits.
                return UnitsToPixels(units) * 2;
            }
            else
            {
                return UnitsToPixels(units);
            }
        }

        /// <summary>
        /// Casts a ray from the main camera through the screen point and returns the hit object
        /// whose collider transform has the smallest z, or null with a log line when nothing is
        /// hit. RaycastAll gives no guaranteed order, so the hits are first bubble-sorted by z
        /// ascending. The sort uses the collider's transform position, not the hit distance.
        /// </summary>
        public static GameObject GetFirstPickObject(Vector3 screenpos)
        {
            Ray r = Camera.main.ScreenPointToRay( screenpos );
            RaycastHit[] hits = Physics.RaycastAll( r );
            
            for( int i = 0; i < hits.Length; ++i )
            {
                for( int j = 0; j < hits.Length - 1; ++j )
                {
                    if( hits[ j ].collider.transform.position.z > hits[ j + 1 ].collider.transform.position.z )
                    {
                        RaycastHit hit = hits[ j + 1 ];
                        hits[ j + 1 ] = hits[ j ];
                        hits[ j ] = hit;
                    }
                }
            }

            if( hits.Length > 0 )
            {
                string output = "GeneralUtil.GetFirstPickObject with position " + screenpos.ToString( "F4" ) + " hits " + hits[ 0 ].collider.gameObject.name + " first.\n";
                output += "Full list of hits:\n";
                foreach( RaycastHit hit in hits )
                {
                    output += hit.collider.gameObject.name + " at position " + hit.collider.transform.position.ToString("F4") + "\n";
                }
                return hits[ 0 ].collider.gameObject;
            }
            else
            {
                Debug.Log( "Nothing was hit with raycast from position " + screenpos.ToString( "F4" ) + "." );
                return null;
            }
        }

        /// <summary>
        /// Uses the same ray and z-ordered sort as GetFirstPickObject but returns every hit object,
        /// smallest z first; returns an empty array when nothing is hit.
        /// </summary>
        public static GameObject[] GetAllPickObjects( Vector3 screenpos )
        {
            Ray r = Camera.main.ScreenPointToRay( screenpos );
            RaycastHit[] hits = Physics.RaycastAll( r );

            for( int i = 0; i < hits.Length; ++i )
            {
                for( int j = 0; j < hits.Length - 1; ++j )
                {
                    if( hits[ j ].collider.transform.position.z > hits[ j + 1 ].collider.transform.position.z )
                    {
                        RaycastHit hit = hits[ j + 1 ];
                        hits[ j + 1 ] = hits[ j ];
                        hits[ j ] = hit;
                    }
                }
            }

            GameObject[] objects = new GameObject[ hits.Length ];
            for( int i = 0; i < hits.Length; ++i )
            {
                objects[ i ] = hits[ i ].collider.gameObject;
            }
            return objects;
        }

        /// <summary>
        /// Returns the first result of GetComponentsInChildren, honoring includeInactive, or null
        /// when nothing matches. Unity checks the object itself before its descendants. The
        /// Transform, RectTransform and Component overloads forward here through their gameObject.
        /// </summary>
        public static T GetComponentInChildren<T>(this GameObject go, bool includeInactive) where T:Component
        {
            T[] types = go.GetComponentsInChildren<T>( includeInactive );
            if (types.Length > 0)
            {
                return types[0];
            }

            return (default(T));
        }        

        public static T GetComponentInChildren<T>(this Transform t, bool includeInactive) where T:Component
        {
            return( t.gameObject.GetComponentInChildren<T>( includeInactive ) );
        }

        public static T GetComponentInChildren<T>(this RectTransform rt, bool includeInactive) where T:Component
        {
            return( rt.gameObject.GetComponentInChildren<T>( includeInactive ) );
        }

        public static T GetComponentInChildren<T>(this Component c, bool includeInactive) where T:Component
        {
            return( c.gameObject.GetComponentInChildren<T>( includeInactive ) );
        }

        public static void AnchorTo( this GameObject go, Anchor a, Vector3 position )
        {
            AnchorTo( go, a, position, null );
        }

        /// <summary>
        /// Builds a throwaway GameObject at the target spot and anchors go to it. The parent is
        /// assigned before localPosition, so the coordinates are read in localToObject's space;
        /// without localToObject they are world coordinates.
        /// </summary>
        public static void AnchorTo( this GameObject go, Anchor a, Vector3 position, Transform localToObject )
        {
            GameObject goPosition = new GameObject( "tempAnchorPosition" );
            if( localToObject != null )
            {
                goPosition.transform.parent = localToObject;
            }
            if( localToObject != null )
            {
                goPosition.transform.localPosition = position;
            }
            else
            {
                goPosition.transform.position = position;
            }
            go.AnchorTo( a, new OtherAnchor( goPosition ) );
            // Destroy defers removal to the end of the frame, so the helper object lingers until
            // then, but the anchoring call has already run.
            MonoBehaviour.Destroy( goPosition );
        }

        /// <summary>
        /// Adds an AnchorControl, configures it, calls ForceUpdate once and destroys the component
        /// again, so the component does not stay on the object past this frame.
        /// </summary>
        public static void AnchorTo( this GameObject go, Anchor a, OtherAnchor b )
        {
            AnchorControl ctrl = go.AddComponent<AnchorControl>();
            ctrl.anchor = a;
            ctrl.otherAnchor = b;
            ctrl.ForceUpdate();
            MonoBehaviour.Destroy( ctrl );
        }

        /// <summary>
        /// Builds a slash-separated path from the root down by recursion, such as
        /// "Root/Panel/Button"; a root object returns just its own name.
        /// </summary>
        public static string GetHierarchyPath(this Transform t)
        {
            if (t.parent == null)
            {
                return(t.name);
            }

            return(t.parent.GetHierarchyPath()+"/"+t.name);
        }

        /// <summary>
        /// Produces uppercase RRGGBBAA without a leading '#': (255, 0, 128, 255) gives "FF0080FF".
        /// HexToColor32 requires a '#', so prepend one to parse the result back.
        /// </summary>
        public static string ToHex(this Color32 color)
        {
            return (color.r.ToString("X2")+color.g.ToString("X2")+color.b.ToString("X2")+color.a.ToString("X2"));
        }

        public static string ToHex(this Color color)
        {
            return (((Color32)color).ToHex());
        }

        /// <summary>
        /// Parses "#RRGGBB" or "#RRGGBBAA". Each pair is read only if the string is long enough,
        /// and unread channels stay 255, so "#FF8000" gives (255, 128, 0, 255). Short forms are not
        /// expanded: "#F00" reads only "F0" as red and gives (240, 255, 255, 255). A pair that
        /// fails to parse becomes 0. A string without '#' logs an error and yields white.
        /// </summary>
        public static Color32 HexToColor32(this string hex)
        {
            if(hex.StartsWith("#"))
            {
                byte r = 255;
                byte g = 255;
                byte b = 255;
                byte a = 255;

                if(hex.Length>=3)
                {
                    Byte.TryParse(hex.Substring(1,2),System.Globalization.NumberStyles.HexNumber,null,out r);
                }
                if(hex.Length>=5)
                {
                    Byte.TryParse(hex.Substring(3,2),System.Globalization.NumberStyles.HexNumber,null,out g);
                }
                if(hex.Length>=7)
                {
                    Byte.TryParse(hex.Substring(5,2),System.Globalization.NumberStyles.HexNumber,null,out b);
                }
                if(hex.Length>=9)
                {
                    Byte.TryParse(hex.Substring(7,2),System.Globalization.NumberStyles.HexNumber,null,out a);
                }

                return (new Color32(r,g,b,a));
            }
            else
            {
                Debug.LogError("ERROR - Converting '"+hex+"' to color, should start with '#'.");
                return ((Color32)Color.white);
            }
        }

        /// <summary>
        /// Color32 converts implicitly to Color, scaling channels to 0..1.
        /// </summary>
        public static Color HexToColor(this string hex)
        {
            return(hex.HexToColor32());
        }

    }
}
