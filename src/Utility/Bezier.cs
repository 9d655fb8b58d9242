/*
 * Quadratic Bézier curve from Start to End, pulled toward Control. Evaluate and Derivative work
 * for any t, and Points holds a precomputed polyline at evenly spaced parameter values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utility {
    public class Bezier {
        #region Properties

        public Vector3 Start { get; }
        public Vector3 End { get; }
        public Vector3 Control { get; }
        public Vector3[] Points { get; }

        #endregion

        #region Constructor

        public Bezier(Vector3 start, Vector3 end, Vector3 control, int segments) {
            Start = start;
            End = end;
            Control = control;
            Points = GetPoints(segments);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// At t = 0.5 this gives 0.25 Start + 0.5 Control + 0.25 End.
        /// </summary>
        public Vector3 Evaluate(float t) => (1f - t) * (1f - t) * Start + 2f * (1f - t) * t * Control + t * t * End;
        public Vector3 Derivative(float t) => 2f * (1f - t) * (Control - Start) + 2f * t * (End - Control);

        #endregion

        #region Private Methods

        private Vector3[] GetPoints(int segments) {
            if (segments < 1) return new Vector3[0];
            var result = new List<Vector3> {Start};
            // For 4 segments this adds t = 0.25, 0.5 and 0.75 between the endpoints, giving 5
            // points; fewer than 1 segment yields none.
            for (var i = 1; i < segments; i++) result.Add(Evaluate((float) i / segments));
            result.Add(End);
            return result.ToArray();
        }

        #endregion
    }
}
