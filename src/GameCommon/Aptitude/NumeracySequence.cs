/*
 * Serializable numeracy item: an array of integer values with one index marked as missing.
 */
using System;

namespace GameCommon.Aptitude {

[Serializable]
public class NumeracySequence: ItemBase {
    public const int MAX_STEP_DIGITS = 3;
    public const int LENGTH = 6;
    public int[] values;
    public int missingIndex;
}

}
