/*
 * Sorts the containment samples taken along a segment into one pattern, then checks that pattern
 * against a rule. Classify scans the samples once, counting separate runs of Inside samples and
 * recording the first and last Inside index. Each Validate method calls Classify and accepts or
 * rejects the resulting pattern.
 */
namespace ProceduralStructures.Core
{
    public static class ProceduralSpaceColonizationConstraintEvaluation
    {
        public static ProceduralSpaceColonizationSegmentContainmentPattern Classify(
            ProceduralSpaceColonizationSegmentSample[] samples)
        {
            if (samples == null || samples.Length == 0)
            {
                // Null or empty input counts as never entering, so every Validate method passes
                // it.
                return ProceduralSpaceColonizationSegmentContainmentPattern.NoneInside;
            }

            int firstInsideIndex = -1;
            int lastInsideIndex = -1;
            // This counts runs, not samples: Inside, Outside, Inside gives two runs and is classed
            // as DiscontinuousInside.
            int insideRangeCount = 0;
            bool inInsideRange = false;

            for (int i = 0; i < samples.Length; i++)
            {
                if (samples[i].Containment == ProceduralSpaceColonizationPointContainment.Inside)
                {
                    if (firstInsideIndex < 0)
                    {
                        firstInsideIndex = i;
                    }

                    lastInsideIndex = i;

                    if (!inInsideRange)
                    {
                        insideRangeCount++;
                        inInsideRange = true;
                    }

                    continue;
                }

                // Any non-Inside sample closes the current run, so the next Inside sample opens a
                // new one.
                inInsideRange = false;
            }

            if (firstInsideIndex < 0)
            {
                return ProceduralSpaceColonizationSegmentContainmentPattern.NoneInside;
            }

            if (insideRangeCount > 1)
            {
                return ProceduralSpaceColonizationSegmentContainmentPattern.DiscontinuousInside;
            }

            // With a single run, its two ends decide the pattern. For Outside, Inside, Inside the
            // first index is 1 and the last is 2, giving EnterThenInside. Inside, Inside, Outside
            // starts inside but does not end there, so it also falls through to EnterThenExit.
            bool startsInside = firstInsideIndex == 0;
            bool endsInside = lastInsideIndex == samples.Length - 1;

            if (startsInside && endsInside)
            {
                return ProceduralSpaceColonizationSegmentContainmentPattern.InsideOnly;
            }

            if (endsInside)
            {
                return ProceduralSpaceColonizationSegmentContainmentPattern.EnterThenInside;
            }

            return ProceduralSpaceColonizationSegmentContainmentPattern.EnterThenExit;
        }

        public static bool ValidateStayInside(ProceduralSpaceColonizationSegmentSample[] samples)
        {
            ProceduralSpaceColonizationSegmentContainmentPattern pattern = Classify(samples);

            // A segment that never enters passes. Otherwise it must still be inside at its last
            // sample, so EnterThenExit and DiscontinuousInside fail.
            if (pattern == ProceduralSpaceColonizationSegmentContainmentPattern.NoneInside)
            {
                return true;
            }

            return pattern == ProceduralSpaceColonizationSegmentContainmentPattern.InsideOnly ||
                   pattern == ProceduralSpaceColonizationSegmentContainmentPattern.EnterThenInside;
        }

        public static bool ValidateEnterAndExitAllowed(
            ProceduralSpaceColonizationSegmentSample[] samples)
        {
            // No run or one run passes; only a segment that leaves and then re-enters fails.
            return Classify(samples) != ProceduralSpaceColonizationSegmentContainmentPattern.DiscontinuousInside;
        }

        public static bool ValidatePreferInside(ProceduralSpaceColonizationSegmentSample[] samples)
        {
            return ValidateEnterAndExitAllowed(samples);
        }
    }
}
