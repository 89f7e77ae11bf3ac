// Stand-in for AwesomeEngine's cars. No physics simulation: each fixed step the car drives from its wheels'
// motor, brake and steer settings of the step before (so later changes, e.g. nitro, count), then sets them
// anew from its inputs. Its wheels are the WheelColliders under it, in order: front left, front right,
// rear left, rear right; the rear ones drive, the front ones steer.
using System.Collections.Generic;
using AwesomeEngine.Camera;
using AwesomeEngine.Props.Vehicles.BaseVehicle;
using AwesomeEngine.Props.Vehicles.BaseVehicle.Parts;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar.Components;
using UnityEngine;

namespace AwesomeEngine.Props.Vehicles.Cars
{
    public class WheelData
    {
        public int Index;
        public WheelCollider Collider;
        public WheelPart Part;

        public bool IsBroken { get { return Part != null && Part.IsBroken; } }
    }

    public class WheelPart : VehiclePart
    {
        internal WheelData Wheel;
    }
}

namespace AwesomeEngine.Props.Vehicles.Cars.BaseCar
{
    public class Car : Vehicle
    {
        public float MaxMotorTorque = 1500f;
        public float MaxBrakeTorque = 3000f;
        public float MaxSteeringAngle = 35f;
        public float MaxSpeedKmh = 150f;

        public List<WheelData> WheelData = new List<WheelData>();

        private float motorInput, brakeInput, steerInput;

        public CarCameras CarCameras { get; private set; }

        public float MotorInput { get { return motorInput; } set { motorInput = Mathf.Clamp(value, -1f, 1f); } }
        public float BrakeInput { get { return brakeInput; } set { brakeInput = Mathf.Clamp01(value); } }
        public float SteerInput { get { return steerInput; } set { steerInput = Mathf.Clamp(value, -1f, 1f); } }

        /// <summary>The steering as an angle in degrees (SteerInput times MaxSteeringAngle).</summary>
        public float SteerInputAngle
        {
            get { return steerInput * MaxSteeringAngle; }
            set { SteerInput = MaxSteeringAngle > 0f ? value / MaxSteeringAngle : 0f; }
        }

        public float SpeedMs { get { return rigidbody != null ? rigidbody.velocity.magnitude : 0f; } }
        public float SpeedKmh { get { return SpeedMs * 3.6f; } }

        public bool IsGrounded
        {
            get { return WheelData.Count == 0 || WheelData.Exists(w => !w.IsBroken && w.Collider.isGrounded); }
        }

        protected override void Awake()
        {
            if (WheelData.Count == 0)
            {
                foreach (WheelCollider wheel in GetComponentsInChildren<WheelCollider>(true))
                    WheelData.Add(new WheelData { Index = WheelData.Count, Collider = wheel });
            }
            CarCameras = new CarCameras(this);
            base.Awake();
        }

        public virtual void ResetInput()
        {
            motorInput = 0f;
            brakeInput = 0f;
            steerInput = 0f;
        }

        protected virtual void FixedUpdate()
        {
            Drive(Time.fixedDeltaTime);

            bool wrecked = VehicleDamage != null && VehicleDamage.IsBroken;
            foreach (WheelData wheel in WheelData)
            {
                wheel.Collider.motorTorque = wheel.Index >= 2 && !wrecked ? motorInput * MaxMotorTorque / 2f : 0f;
                wheel.Collider.brakeTorque = wrecked ? MaxBrakeTorque : brakeInput * MaxBrakeTorque / WheelData.Count;
                wheel.Collider.steerAngle = wheel.Index < 2 ? SteerInputAngle : 0f;
            }
        }

        private void Drive(float deltaTime)
        {
            Rigidbody body = rigidbody;
            if (body == null || body.isKinematic)
                return;

            float torque = 0f, brake = 0f, steer = 0f, radius = 0.5f, front = 0f, rear = 0f;
            foreach (WheelData wheel in WheelData)
            {
                WheelCollider c = wheel.Collider;
                if (wheel.Index < 2)
                    front += c.transform.localPosition.z / 2f;
                else
                    rear += c.transform.localPosition.z / 2f;
                if (wheel.IsBroken || !c.isGrounded)
                    continue;
                torque += c.motorTorque;
                brake += c.brakeTorque;
                radius = c.radius;
                if (wheel.Index < 2)
                    steer = c.steerAngle;
            }

            float speed = Vector3.Dot(body.velocity, transform.forward);
            speed += torque / radius / body.mass * deltaTime;
            speed = Mathf.MoveTowards(speed, 0f, (brake / radius / body.mass + 1f) * deltaTime);
            speed = Mathf.Clamp(speed, -MaxSpeedKmh / 10.8f, MaxSpeedKmh / 3.6f);

            float wheelBase = Mathf.Max(front - rear, 1f);
            transform.Rotate(0f, speed * Mathf.Tan(steer * Mathf.Deg2Rad) / wheelBase * Mathf.Rad2Deg * deltaTime, 0f, Space.World);
            body.velocity = transform.forward * speed + Vector3.up * body.velocity.y;
        }
    }
}

namespace AwesomeEngine.Props.Vehicles.Cars.BaseCar.Components
{
    /// <summary>The car's cameras: activating them points the camera manager at the car.</summary>
    public class CarCameras
    {
        private readonly Car car;

        public CarCameras(Car car)
        {
            this.car = car;
        }

        public void ActivateCamera()
        {
            CameraManager manager = CameraManager.Instance;
            if (manager == null)
                return;
            manager.CameraInterface.SetTarget(car.COM != null ? car.COM : car.transform);
            manager.CameraInterface.SetEnabled(true);
        }
    }
}
