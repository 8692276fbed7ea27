namespace GameCommon {
/// <summary>One step of a promotional sequence: a brochure, and whether it is to be included.</summary>
public class PromotionalSequenceItem {
    public readonly int brochureNum;
    public readonly bool include;

    public PromotionalSequenceItem(int brochureNum, bool include) {
        this.brochureNum = brochureNum;
        this.include = include;
    }
}
}
