using System;
using System.Collections.Generic;

namespace GameCommon.PsychValueFactories {
/// <summary>Random promotional sequences of regular (included) and distractor items.</summary>
public class PromotionalSequenceFactory {
    readonly Random random;

    public PromotionalSequenceFactory(Random random) {
        this.random = random ?? new Random();
    }

    /// <summary>
    /// numRegularItems included items and numDistractorItems excluded ones in random order, never
    /// more than maxConsecutiveDistractors excluded in a row. Each is on a random brochure in
    /// [0, numBrochures), never the same brochure twice in a row (unless there is only one).
    /// </summary>
    public List<PromotionalSequenceItem> Generate(int numRegularItems, int numDistractorItems, int maxConsecutiveDistractors, int numBrochures) {
        // Distractors go into the gaps around the regular items, each gap holding at most the maximum.
        var gaps = new int[numRegularItems + 1];
        if (numDistractorItems > 0 && (long)gaps.Length * maxConsecutiveDistractors < numDistractorItems) {
            throw new ArgumentException("Too many distractors for the maximum in a row");
        }
        var open = new List<int>();
        for (int i = 0; i < gaps.Length; i++) open.Add(i);
        for (int d = 0; d < numDistractorItems; d++) {
            int pick = random.Next(open.Count);
            if (++gaps[open[pick]] == maxConsecutiveDistractors) open.RemoveAt(pick);
        }

        var sequence = new List<PromotionalSequenceItem>();
        int last = -1;
        for (int i = 0; i < gaps.Length; i++) {
            for (int d = 0; d < gaps[i]; d++) sequence.Add(new PromotionalSequenceItem(NextBrochure(ref last, numBrochures), false));
            if (i < numRegularItems) sequence.Add(new PromotionalSequenceItem(NextBrochure(ref last, numBrochures), true));
        }
        return sequence;
    }

    int NextBrochure(ref int last, int numBrochures) {
        int brochure;
        if (numBrochures <= 1 || last < 0) {
            brochure = random.Next(Math.Max(numBrochures, 1));
        } else {
            brochure = random.Next(numBrochures - 1);
            if (brochure >= last) brochure++;
        }
        last = brochure;
        return brochure;
    }
}
}
