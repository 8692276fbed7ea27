namespace GameCommon {
public static class MathUtils {

    /// <summary>
    /// The shortest signed step from position `from` to index `to` on a ring of count places:
    /// ModularOffset(4, 0, 5) is 1, ModularOffset(0, 4, 5) is -1.
    /// </summary>
    public static float ModularOffset(float from, int to, int count) {
        if (count <= 0) return to - from;
        float offset = (to - from) % count;
        if (offset > count / 2f) offset -= count;
        else if (offset < -count / 2f) offset += count;
        return offset;
    }
}
}
