/*
 * Logs the results of GetPermutations over 1 to 14 (inclusive) with size 3: a count, then each
 * result as semicolon-separated numbers.
 */
using System;
using System.Linq;
using UnityEngine;

public class TestScene : MonoBehaviour {
    #region Functions

    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake ()
    {
        var permutations = Permutations.GetPermutations ( Enumerable.Range ( 1 , 14 ) , 3 );
        // Count() walks the sequence, and the loop walks it again.
        var debugString = "Combinations : " + permutations.Count () + "\n";
        foreach ( var enumerable in permutations )
        {
            var s = string.Empty;
            foreach ( var i in enumerable )
            {
                s += i + ";";
            }
            debugString += s + "\n";
        }
        Debug.Log ( debugString );
    }

    #endregion

}
