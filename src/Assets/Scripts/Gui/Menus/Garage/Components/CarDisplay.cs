using RenviRel.Management.CarManagement;
using RenviRel.Management.CarManagement.Upgrading;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components;
using UnityEngine;


namespace RenviRel.Gui.Menus.Garage.Components
{
  public class CarDisplay : MonoBehaviour
  {
    public global::UnityEngine.Rect Rectangle;
    public global::UnityEngine.Camera GuiCamera;
    public global::UnityEngine.Camera Camera;
    public global::UnityEngine.Transform Stage;
    public global::UnityEngine.Transform SpawnPoint;
    public global::UnityEngine.Light Light;
    public float CarRotationSpeed = -15f;
    private UnityEngine.Vector3 carRotEuler;

    public global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.AdvancedCar SpawnedCar { get; private set; }

    private void OnEnable()
    {
      this.ConfigureCamera();
    }

    private void FixedUpdate()
    {
      this.UpdateCarRotation();
    }

    public global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.AdvancedCar SpawnCar(global::RenviRel.Management.CarManagement.CarSlot carSlot)
    {
      global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.AdvancedCar carPrefab = carSlot.Car;
      global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components.AdvancedCarVisuals component = this.SpawnCar(carPrefab).VehicleVisuals;
      Material material1 = carSlot.SelectedBodySkin.Skin;
      component.SetBodySkin(material1);
      Material material2 = carSlot.SelectedWheelsSkin.Skin;
      component.SetWheelSkin(material2);
      return this.SpawnedCar;
    }

    public global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.AdvancedCar SpawnCar(global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.AdvancedCar carPrefab)
    {
      if ((UnityEngine.Object) this.SpawnedCar != (UnityEngine.Object) null)
        this.DestroyCar();
      Quaternion rotation = Quaternion.Euler(this.carRotEuler);
      this.SpawnedCar = UnityEngine.Object.Instantiate((UnityEngine.Object) carPrefab, this.SpawnPoint.position, rotation) as global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.AdvancedCar;
      this.SpawnedCar.transform.parent = this.SpawnPoint;
      this.SpawnedCar.rigidbody.useGravity = false;
      this.SpawnedCar.rigidbody.isKinematic = true;
      this.SpawnedCar.name = carPrefab.name;
      global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components.AdvancedCarVisuals vehicleVisuals = this.SpawnedCar.VehicleVisuals;
      vehicleVisuals.SetDriverEnabled(false);
      vehicleVisuals.AnimateWheelRoll = false;
      vehicleVisuals.AnimateSuspension = false;
      vehicleVisuals.UseShadowBlob = false;
      foreach (global::AwesomeEngine.Props.Vehicles.Cars.WheelData wheelDatum in this.SpawnedCar.WheelData)
      {
        wheelDatum.Collider.gameObject.SetActive(false);
      }
      return this.SpawnedCar;
    }

    public void DestroyCar()
    {
      if ((UnityEngine.Object) this.SpawnedCar == (UnityEngine.Object) null)
        return;
      UnityEngine.Object.Destroy((UnityEngine.Object) this.SpawnedCar.gameObject);
      this.SpawnedCar = null;
    }

    public void ResetRotation()
    {
      this.carRotEuler = global::UnityEngine.Vector3.zero;
      if (!((UnityEngine.Object) this.SpawnedCar != (UnityEngine.Object) null))
        return;
      this.SpawnedCar.transform.rotation = Quaternion.Euler(this.carRotEuler);
    }

    private void UpdateCarRotation()
    {
      if (!this.SpawnedCar)
        return;
      this.carRotEuler.y += Time.deltaTime * this.CarRotationSpeed;
      this.SpawnedCar.rigidbody.rotation = Quaternion.Euler(this.carRotEuler);
    }

    [UnityEngine.ContextMenu("Configure camera")]
    public void ConfigureCamera()
    {
      if (UnityEngine.Application.isPlaying)
        this.GuiCamera = AwesomeEngine.Core.Managers.Manager<global::AwesomeEngine.Gui.GuiManager>.Instance.GuiCamera;
      global::UnityEngine.Bounds bounds = this.GetBounds();
      global::UnityEngine.Rect rect = this.Camera.rect;
      global::UnityEngine.Vector3 boundsMin = bounds.min;
      global::UnityEngine.Vector3 viewportMin = this.GuiCamera.WorldToViewportPoint(boundsMin);
      rect.x = viewportMin.x;
      rect.y = viewportMin.y;
      global::UnityEngine.Vector3 boundsMax = bounds.max;
      global::UnityEngine.Vector3 viewportMax = this.GuiCamera.WorldToViewportPoint(boundsMax);
      global::UnityEngine.Vector3 viewportSize = viewportMax - viewportMin;
      rect.width = viewportSize.x;
      rect.height = viewportSize.y;
      this.Camera.rect = rect;
    }

    public void SetBodySkin(Material material)
    {
      if ((UnityEngine.Object) this.SpawnedCar == (UnityEngine.Object) null)
        return;
      this.SpawnedCar.VehicleVisuals.SetBodySkin(material);
    }

    public global::UnityEngine.Bounds GetBounds()
    {
      return new global::UnityEngine.Bounds(this.GetCenter(), this.GetSize());
    }

    public global::UnityEngine.Vector3 GetCenter()
    {
      return this.transform.position;
    }

    public global::UnityEngine.Vector3 GetSize()
    {
      return global::UnityEngine.Vector3.Scale((global::UnityEngine.Vector3) this.Rectangle.size, this.transform.lossyScale);
    }
  }
}
