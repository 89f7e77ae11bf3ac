/*
 * A GUI steering wheel whose SteeringAngle, clamped to -1..1, rotates it about z by up to
 * maxWheelRotation degrees. A press records the wheel's screen centre and the start point. Each
 * drag update turns the signed angle between the centre-to-start and centre-to-current vectors
 * into SteeringAngle. After release, the angle eases back toward zero.
 */
using UnityEngine;
using AwesomeEngine.Gui.Components;

namespace RenviRel.Gui.Hud.Components {
    public class SteeringWheel : GuiComponent {
        private float steeringAngle = 0;
        public float SteeringAngle {
            get { return steeringAngle; }
            set {
                steeringAngle = Mathf.Clamp(value, -1, 1);
                UpdateSteeringWheel();
            }
        }

        public bool returnOnRelease = true;
        [Range(0, 10)]
        public float returnSpeed = 6;

        [Range(0, 180)]
        public float maxWheelRotation = 90;

        protected override void UpdateComponent() {
            if (!IsDown && returnOnRelease) {
                // Moves a fraction of the way to zero each frame: at 60 fps with returnSpeed 6 the
                // factor is 0.1, so 1 becomes 0.9, then 0.81, and never quite reaches zero.
                SteeringAngle = Mathf.Lerp(SteeringAngle, 0, Time.deltaTime * returnSpeed);
            }
        }

        void UpdateSteeringWheel() {
            transform.localRotation = Quaternion.Euler(0, 0, -steeringAngle * maxWheelRotation);
        }

        #region Circular rotation


        private Vector3 centerPosition, centerToStart, centerToCurrent, inputPositionStart;

        private float angle, prevAngle;

        public override void PressDown(Vector3 position) {
            base.PressDown(position);
            centerPosition = GuiCamera.WorldToScreenPoint(Bounds.center);
            inputPositionStart = position;
        }

        public override void UpdatePressedDown(Vector3 position) {
            UpdateAngle(position);
            var angleSign = Mathf.Sign(angle);
            var prevAngleSign = Mathf.Sign(prevAngle);

            // Near full lock, overshooting maxWheelRotation or flipping sign rebases the start
            // vector so the angle reads prevAngleSign times maxWheelRotation, which holds the
            // wheel at full lock instead of jumping to the other side.
            if (Mathf.Abs(angle) > maxWheelRotation || angleSign != prevAngleSign) {
                if (Mathf.Abs(SteeringAngle) > 0.9f) {
                    // rotate a little bit in the touched direction
                    var rotationStep = prevAngleSign * maxWheelRotation;
                    var quaternionStep = Quaternion.Euler(new Vector3(0, 0, rotationStep));
                    inputPositionStart = centerPosition + quaternionStep * centerToCurrent;

                    UpdateAngle(position);
                }
            }

            SteeringAngle = angle / maxWheelRotation;
            prevAngle = angle;
        }

        private void UpdateAngle(Vector3 newPosition) {
            centerToStart = (inputPositionStart - centerPosition).normalized;
            centerToCurrent = (newPosition - centerPosition).normalized;

            var cross = Vector3.Cross(centerToStart, centerToCurrent);
            var sign = -Mathf.Sign(cross.z);

            // Vector3.Angle gives 0..180 degrees, and the z component of the cross product decides
            // the sign.
            angle = sign * Vector3.Angle(centerToStart, centerToCurrent);
        }

        public override void OnDrawGizmos() {
            base.OnDrawGizmos();
            Gizmos.color = Color.red;
            Gizmos.DrawLine(Bounds.center, Bounds.center + centerToStart * 2);
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(Bounds.center, Bounds.center + centerToCurrent * 2);
        }

	#endregion
    }

}
