/*
 * Drives a racing car around a looping path of node transforms. The current node becomes Target,
 * and DriveToTarget turns distance, speed and steering angle into an aggression score that chooses
 * throttle, partial throttle or braking. Settings are replaced by difficulty through the AI
 * manager, and Start then scales them by the driver's aggressiveness. A SetDifficulty call after
 * Start replaces Settings and discards that scaling. When the target is behind, the car picks once
 * between a reversing 180 and a full-lock wide turn, and keeps that choice until the target is
 * ahead again.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using RenviRel.AI.Agents.Base;
using RenviRel.AI.Agents.Derby.Base;
using RenviRel.AI.Agents.Derby.Racing.States;
using RenviRel.AI.Pathing;
using RenviRel.Gameplay.GameModes.Derby.Racing;
using UnityEngine;
using Path = RenviRel.AI.Pathing.Path;

namespace RenviRel.AI.Agents.Derby.Racing {
    public class DerbyRacingCarAI : DerbyCarAI {
        [SerializeField]
        private Path path;

        private int nodeIndex;

        public bool ShowDebug;

        private float estArrivalTime;
        private float AggressionAssessment;

        // force input
        private float motorInput;
        private float brakeInput;
        private float steerAngle;

        public RaceCarAISettings Settings;

        public Transform Node {
            get { return GetNode(nodeIndex); }
        }

        /// <summary>
        /// At the last node this wraps to node 0 through GetNode.
        /// </summary>
        public Transform NextNode {
            get { return GetNode(nodeIndex + 1); }
        }

        public Path Path {
            get { return path; }
            set { SetPath(value); }
        }

        protected override void Awake() {
            base.Awake();

            Settings = new RaceCarAISettings();
        }

        protected override void Start() {
            base.Start();

            // adjust settings based on difficulty
            if (DriverProfile != null) {
                // Normal aggressiveness leaves Settings unchanged. With the default values, Mild
                // gives BrakeAtAggro 1400 * 0.75 = 1050 and EtaResponseTime 7 * 1.3 = 9.1.
                switch (DriverProfile.Aggressiveness) {
                    case AI.Profiles.AggressivenessLevel.Mild:
                        Settings.BrakeAtAggro *= 0.75f;
                        Settings.EtaResponseTime *= 1.3f;
                        break;

                    case AI.Profiles.AggressivenessLevel.Aggressive:
                        Settings.BrakeAtAggro *= 1.25f;
                        Settings.EtaResponseTime *= 0.8f;
                        break;
                }
            }

            StateMachine.ChangeState(new PathFollowingState());
        }

        public override void SetDifficulty(float normalizedDifficulty) {
            base.SetDifficulty(normalizedDifficulty);

            AIManager aiManager = Manager<AIManager>.Instance;
            Settings = aiManager.GetRaceCarAISettings(normalizedDifficulty);

            // just a bit of configurator clamping, not sure if this will cause problems
            advancedCar.Configurator.UpgradeLevels.Engine =
                Mathf.Clamp(advancedCar.Configurator.UpgradeLevels.Engine, 0, 10);
        }

        /// <summary>
        /// Restarts at node 0 and refreshes Target at once, advancing to node 1 if the car already
        /// stands within reach of node 0.
        /// </summary>
        public void SetPath(Path path) {
            this.path = path;

            nodeIndex = 0;
            UpdateNode();
        }

        private bool IsNodeReached(Transform node) {
            return Vector3.Distance(transform.position, node.position) <= Settings.NodeReachDistance;
        }

        /// <summary>
        /// Any index past the end returns node 0, so NextNode wraps at the final node.
        /// </summary>
        private Transform GetNode(int index) {
            // return first node if we exceed length, dumb race can start over!!
            return index > path.Nodes.Count - 1 ? path.Nodes[0] : path.Nodes[index];
        }

        /// <summary>
        /// Advances at most one node per call, and wraps to 0 after the last node.
        /// </summary>
        public void UpdateNode() {
            if (IsNodeReached(Node)) {
                nodeIndex++;

                if (nodeIndex > Path.Nodes.Count - 1) {
                    nodeIndex = 0;
                }
            }

            // update target
            Target = Node;
        }

        protected override void UpdateAI() {
            StateMachine.Update();
        }

        public override void DriveToTarget() {
            // if we don't have a target, bail
            if (Target == null) {
                return;
            }

            brakeInput = 0;
            motorInput = 1;

            // steer straight at the target
            steerAngle = AcuteAngleTowardsTarget;

            // At zero speed with a positive distance, float division gives infinity. That clamps
            // to 1 below, so the aggression score becomes 0 and the car goes full throttle.
            estArrivalTime = DistanceToTarget / Car.SpeedMs;

            // convert the two into a value between 0 and 1 so that the next step works better
            float normalizedEtaArrivalTime = Mathf.Clamp(estArrivalTime / Settings.EtaResponseTime, 0, 1);
            float invertedEtaComponent = 1 - normalizedEtaArrivalTime;

            // Example with the defaults: 50 m away at 20 m/s gives an eta of 2.5, normalized 2.5 /
            // 7 = 0.357 and inverted 0.643. With a 30 degree angle at 72 km/h, the score is 0.643
            // * 30 * 72 ≈ 1389.
            AggressionAssessment = invertedEtaComponent
                                   * (Mathf.Abs(steerAngle) * Car.SpeedKmh);

            // deal with angle being lower than "non care" angle
            if (Mathf.Abs(steerAngle) < Settings.NonCareAngle) {
                // Example: a 10 degree angle against a 15 degree threshold removes 5 * 30 = 150
                // from the score, floored at 0.
                float tooSoonness = Settings.NonCareAngle - Mathf.Abs(steerAngle);

                AggressionAssessment = Mathf.Clamp(
                    AggressionAssessment - (tooSoonness * Settings.AggroReductionPerNonCareDegree),
                    0,
                    float.PositiveInfinity
                );
            }

            // brake if aggro too high
            if (AggressionAssessment > Settings.BrakeAtAggro) {
                brakeInput = 1;
                motorInput = 0;
            }
            // reduce motor input if too high
            else if (AggressionAssessment < 0 || AggressionAssessment < Settings.ReduceMotorAtAggro) {
                motorInput = 1;
            }
            else {
                // Continuing the example: a score of 1389 is below 1400, so pointsHigher is (1389
                // - 600) / 100 ≈ 7.89 and motor input is 1 - 7.89 * 0.05 ≈ 0.61.
                float pointsHigher = (AggressionAssessment - Settings.ReduceMotorAtAggro) / 100;
                motorInput = 1f - (pointsHigher * Settings.MotorReductionPer100Aggro);
            }

            // turn around
            if (IsTargetBehind) {
                // decide turn action if not decided already
                if (turnAction == ReverseTurnAction.None) {
                    // One chance in four for a wide turn, otherwise a 180.
                    turnAction = Random.Range(0, 4) == 0 ? ReverseTurnAction.WideTurn : ReverseTurnAction.Turn180;
                }

                // if we're doing a 180, reverse everything
                if (turnAction == ReverseTurnAction.Turn180) {
                    // Negating both reverses the car and flips the steering, so the braking or
                    // throttle decision above carries into reverse.
                    motorInput *= -1;
                    steerAngle *= -1;
                }
                // if we're doing a wide turn, do a little more stuff to actually drive away
                else if (turnAction == ReverseTurnAction.WideTurn) {
                    float sign = Mathf.Sign(AcuteAngleTowardsTarget);
                    // Full lock toward the target's side, with motor input left as computed.
                    steerAngle = Car.MaxSteeringAngle * sign;
                }
            }
            else {
                // Clearing the choice means the next time the target falls behind, the turn type
                // is chosen afresh.
                turnAction = ReverseTurnAction.None;
            }

            // set inputs
            Car.MotorInput = motorInput;
            Car.BrakeInput = brakeInput;
            Car.SteerInputAngle = steerAngle;
        }
    }
}
