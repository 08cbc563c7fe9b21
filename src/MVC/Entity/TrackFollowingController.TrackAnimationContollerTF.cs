/*
 * Turns a time in the animation of a trimmed stretch of track into progress along all tracks
 * joined end to end. UpdateValues measures every track context, finds where the trimmed stretch
 * starts on that joined length, and builds the sampler over the stretch and the time mapper from
 * the section timing. Rewind then goes from time to the mapper's progress, to distance on the
 * stretch, adds the start offset, divides by the total and sets it on the animator. UpdateValues
 * must run before Rewind.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace MVC.Entity
{
    public partial class TrackFollowingController
    {
        public class TrackAnimationContollerTF : IMarkerPositionProvider
        {
            TrackFollowingProcessing _trackProc;
            private TrackAnimator _trackAnimator;
            private TimeLengthMapper _mapper = new TimeLengthMapper();
            private PathSampler _sampler = new PathSampler();
            private float _startOffset;
            private float _globalTotalLength;

            public TrackAnimationContollerTF(TrackFollowingProcessing trackFollowingProcessing,  TrackAnimator trackAnimator)
            {
                _trackProc = trackFollowingProcessing;
                _trackAnimator = trackAnimator; 
            }

            public void UpdateValues(List<double3> fullPath, List<double3> trimmed, List<double3> sectionPoints, 
                List<float> sectionTimes, List<AnchorData> anchors, List<TrackContext> trackContexts)
            {
                // The total is summed from scratch on each call. For example, contexts
                // (0,0,0)→(3,4,0) and (3,4,0)→(3,4,2) give 5 + 2 = 7.
                _globalTotalLength = 0;
                foreach (var context in trackContexts) 
                {
                    var pts = context.WorldPositions;
                    for (int i = 1; i < pts.Count; i++)
                        _globalTotalLength += (float)math.distance(pts[i - 1], pts[i]);
                }

                _startOffset = 0f;
                // trimmed must hold at least one point. Its first point decides where the stretch
                // starts.
                var firstPoint = trimmed[0];
                bool found = false;
                int processed = 0;
                // The first point within 0.001 of the stretch start is taken. The offset is the
                // full length of the earlier contexts plus this context's length up to that point.
                // With the example above and a start at (3,4,0), index 1 of the first context
                // matches first, so the offset is 5.
                foreach (var context in trackContexts)
                {
                    var pts = context.WorldPositions;
                    for (int i = 0; i < pts.Count; i++)
                    {
                        if (math.distance(pts[i], firstPoint) < 0.001)
                        {
                            for (int j = 0; j < processed; j++)
                            {
                                var prevPts = trackContexts[j].WorldPositions;
                                for (int k = 1; k < prevPts.Count; k++)
                                    _startOffset += (float)math.distance(prevPts[k - 1], prevPts[k]);
                            }
                            for (int k = 1; k <= i; k++)
                                _startOffset += (float)math.distance(pts[k - 1], pts[k]);
                            
                            found = true;
                            break;
                        }
                    }
                    if (found) break;
                    processed++;
                }
                
                // With no match, the offset is fullPath's length up to the first point exactly
                // equal to the start, or all of fullPath if none is.
                if (!found) 
                {
                    _startOffset = 0f;
                    for (int i = 1; i < fullPath.Count; i++)
                    {
                        if (fullPath[i - 1].Equals(firstPoint)) break;
                        _startOffset += (float)math.distance(fullPath[i - 1], fullPath[i]);
                    }
                }

                _sampler.Build(trimmed);
                _mapper.Build(
                    trimmed,
                    sectionPoints,
                    sectionTimes,
                    anchors,
                    _trackProc.WithUvertureAndFinal,
                    _trackProc.UvertureTime,
                    _trackProc.FinishTime,
                    _trackProc.SectionWaitTime, 
                    _trackProc.SectionChangeTime
                );
            }

            public void Rewind(float time)
            {
                float progressFromMapper = _mapper.GetProgress(time);
                
                // For example, mapper progress 0.5 on a stretch 2 long gives 1. Adding offset 5
                // gives 6, and 6 / 7 ≈ 0.857 overall.
                float localDist = progressFromMapper * _sampler.TotalLength;
                
                float globalDist = _startOffset + localDist;
                
                float globalProgress = globalDist / _globalTotalLength;
                
                _trackAnimator.progressAll = globalProgress;

                Debug.Log(globalProgress);
            }

            /// <summary>
            /// This goes by progress on the trimmed stretch, not by the overall progress Rewind
            /// sets.
            /// </summary>
            public float GetTimeFromProgress(float progress) => _mapper.GetTimeFromProgress(progress);
        }
    }
}
