/*
 * Serializable tuning values for the racing AI. They set how close a node counts as reached and
 * how the aggression score maps to throttle reduction and braking.
 */
using UnityEngine;

namespace RenviRel.AI.Agents.Derby.Racing {
    [System.Serializable]
    public class RaceCarAISettings {
        public float NodeReachDistance = 10;
        public float EtaResponseTime = 7;
        public float ReduceMotorAtAggro = 600;
        public float MotorReductionPer100Aggro = 0.05f;
        public float BrakeAtAggro = 1400;

        public float NonCareAngle = 15;
        public float AggroReductionPerNonCareDegree = 30;

        /// <summary>
        /// Returns a new instance with every field blended. Mathf.Lerp clamps t to 0..1, so at t =
        /// 0.5, BrakeAtAggro values of 1000 and 1400 give 1200.
        /// </summary>
        public static RaceCarAISettings Lerp(RaceCarAISettings from, RaceCarAISettings to, float t) {
            return new RaceCarAISettings() {
                NodeReachDistance = Mathf.Lerp(from.NodeReachDistance, to.NodeReachDistance, t),
                EtaResponseTime = Mathf.Lerp(from.EtaResponseTime, to.EtaResponseTime, t),
                ReduceMotorAtAggro = Mathf.Lerp(from.ReduceMotorAtAggro, to.ReduceMotorAtAggro, t),
                MotorReductionPer100Aggro = Mathf.Lerp(from.MotorReductionPer100Aggro, to.MotorReductionPer100Aggro, t),
                BrakeAtAggro = Mathf.Lerp(from.BrakeAtAggro, to.BrakeAtAggro, t),
                NonCareAngle = Mathf.Lerp(from.NonCareAngle, to.NonCareAngle, t),
                AggroReductionPerNonCareDegree = Mathf.Lerp(from.AggroReductionPerNonCareDegree,
                    to.AggroReductionPerNonCareDegree, t)
            };
        }
    }
}
