// Stand-in for the animation controller of Managed DirectX 1.1, which loads only on Windows.
// It plays the matrix keys of one animation set, linear between keys, looping over the set's length.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.DirectX.Direct3D
{
    /// <summary>
    /// Sets each added frame's matrix from its keys at the advanced time, looping at the latest
    /// final key tick and blending matrix entries linearly between keys; unlike Managed DirectX,
    /// which mixes animation sets on tracks, this stub has no tracks.
    /// </summary>
    public class AnimationController : IDisposable
    {
        private readonly double ticksPerSecond;
        private List<Frame> frames = new List<Frame>();
        private List<double[]> keyTicks = new List<double[]>();
        private List<Matrix[]> keyMatrices = new List<Matrix[]>();

        internal AnimationController(double setTicksPerSecond)
        {
            ticksPerSecond = setTicksPerSecond;
        }

        internal void AddAnimation(Frame frame, double[] ticks, Matrix[] matrices)
        {
            frames.Add(frame);
            keyTicks.Add(ticks);
            keyMatrices.Add(matrices);
        }

        /// <summary>
        /// Seconds advanced since the last reset
        /// </summary>
        public double Time { get; private set; }

        public void AdvanceTime(double timeDelta)
        {
            Time += timeDelta;
            double length = keyTicks.Select(ticks => ticks[ticks.Length - 1]).DefaultIfEmpty(0).Max();
            double tick = length > 0 ? Time * ticksPerSecond % length : 0;
            for (int i = 0; i < frames.Count; i++)
            {
                double[] ticks = keyTicks[i];
                int k = 0;
                while (k < ticks.Length - 1 && ticks[k + 1] <= tick)
                    k++;
                if (k == ticks.Length - 1 || tick <= ticks[k])
                {
                    frames[i].TransformationMatrix = keyMatrices[i][k];
                    continue;
                }
                float f = (float)((tick - ticks[k]) / (ticks[k + 1] - ticks[k]));
                float[] from = keyMatrices[i][k].ToArray(), to = keyMatrices[i][k + 1].ToArray();
                frames[i].TransformationMatrix = Matrix.FromArray(from.Select((v, j) => v + (to[j] - v) * f).ToArray());
            }
        }

        public void ResetTime()
        {
            Time = 0;
        }

        public void Dispose()
        {
            frames.Clear();
            keyTicks.Clear();
            keyMatrices.Clear();
        }
    }
}
