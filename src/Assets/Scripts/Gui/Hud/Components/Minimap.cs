/*
 * Draws a minimap in the GUI camera's space: a level image with one coloured arrow per registered
 * car and a white arrow for the player car. Awake creates a Content child at the world point of
 * ViewportPosition and an empty level image under it. SetLevelImage later sizes and anchors that
 * image and works out the scale from level metres to minimap units. Registered cars are kept in
 * both the list and the renderer dictionary, but the player car is kept only in the dictionary.
 * Each frame, once a player car is set, every arrow moves to its car's offset from the level
 * centre and turns by that car's yaw.
 */
using UnityEngine;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using AwesomeEngine.Props.Vehicles.BaseVehicle.Components;
using System.Collections.Generic;

namespace RenviRel.Gui.Hud.Components {
	public class Minimap : MonoBehaviour {
		private Vector3 worldPosition;

		public Vector3 ViewportPosition = new Vector3(0.05f,0.65f,1);
		public Vector2 ViewportAnchor;
		public Vector2 ViewportSize = new Vector2(0.25f,0.25f);
		/// <summary>
		/// Stays at one, so arrows use raw metre offsets, until SetLevelImage computes it.
		/// </summary>
		private Vector3 minimapContentScale = Vector3.one;
		public Vector3 ArrowScale = new Vector3(0.3f,0.3f,0.3f);
		public Sprite ArrowSprite;
		public Color BrokenColor = new Color(6.219512f, 6.219512f, 6.219512f);
		/// <summary>
		/// Detects the level size from the ground bounds instead of using LevelSize
		/// </summary>
		public bool AutodetectLevelSize = true;
		/// <summary>
		/// The level size (should be set in meters)
		/// </summary>
		public Vector3 LevelSize;

		/// <summary>
		/// The centre is the world point shown at the middle of the image, and the size feeds the
		/// metre-to-minimap scale.
		/// </summary>
		private Bounds levelBounds;
		public Color[] Colors = new Color[] {
			Color.red,
			Color.yellow,
			Color.green,
			Color.blue,
			Color.cyan,
			Color.black,
			Color.magenta,
			Color.grey
		};

		/// <summary>
		/// The image displaying the above level size.
		/// </summary>
		private SpriteRenderer levelImageRenderer;

		private Car playerCar;
		public Car PlayerCar {
			get { return playerCar; }
			set { SetPlayerCar(value); }
		}

		private List<Car> cars;
		private Dictionary<Car, SpriteRenderer> spriteRenderersByCar;
		private Transform contentRoot;

		void Awake() {
			cars = new List<Car>();
			spriteRenderersByCar = new Dictionary<Car, SpriteRenderer>();

			// Setup root to make children transform easier!
			var contentRootObject = new GameObject("Content");
			contentRoot = contentRootObject.transform;
			contentRoot.parent = transform;
			contentRoot.localRotation = Quaternion.identity;

			var guiCamera = GuiManager.Instance.GuiCamera;
			worldPosition = guiCamera.ViewportToWorldPoint(ViewportPosition);
			contentRoot.transform.position = worldPosition;


			ResetLevelSize();

			// Setup level image
			GameObject levelImageGO = new GameObject("LevelImage");
			levelImageGO.transform.parent = contentRoot;
			levelImageGO.transform.localPosition = Vector3.zero;
			levelImageGO.layer = GuiManager.Instance.GuiLayer;
			levelImageRenderer = levelImageGO.AddComponent<SpriteRenderer>();
		}

		void Update() {
			// Nothing is drawn until a player car is set, because Draw always positions the player
			// arrow as well.
			if (cars == null || playerCar == null)
				return;

			Draw();
		}

		[ContextMenu("Reset level size")]
		void ResetLevelSize() {
			var worldManager = WorldManager.Instance;
			// With autodetection on and a ground present, the bounds are the ground's bounds;
			// otherwise they are centred on the world origin with the given LevelSize.
			if (AutodetectLevelSize && worldManager.Ground != null) {
				levelBounds = worldManager.Ground.bounds;
				LevelSize = levelBounds.size;
		    }
			else {
				levelBounds = new Bounds(Vector3.zero, LevelSize);
			}
		}

		Color GetColor(int carIndex) {
			// Indices past the palette get a random colour, so with the default eight colours the
			// ninth registered car (index 8) is the first random one.
			if (carIndex > Colors.Length - 1) {
				return new Color(Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f));
			}

			return Colors[carIndex];
		}

		public void SetPlayerCar(Car car) {
			playerCar = car;
			// The player arrow is white and is kept out of the cars list, so Draw positions it
			// separately.
			spriteRenderersByCar[car] = CreateIndicator(Color.white);
		}

		SpriteRenderer CreateIndicator(Color color) {
			var carArrowObject = new GameObject("CarArrow");
			carArrowObject.transform.parent = contentRoot;
			carArrowObject.transform.localPosition = Vector3.zero;
			carArrowObject.transform.localScale = ArrowScale;
			var guiManager = GuiManager.Instance;
			carArrowObject.layer = guiManager.GuiLayer;
			var spriteRenderer = carArrowObject.AddComponent<SpriteRenderer>();
			spriteRenderer.sprite = ArrowSprite;
			spriteRenderer.color = color;

			return spriteRenderer;
		}

		public void SetLevelImage(Sprite image) {
			// Get the distance to display based upon the displayed z level
			var guiCamera = GuiManager.Instance.GuiCamera;
			var topLeft = guiCamera.ViewportToWorldPoint(Vector3.zero);
			var bottomRight = guiCamera.ViewportToWorldPoint(ViewportSize);
			var displayDistance = bottomRight - topLeft;

			var imageOriginalSize = image.bounds.size;
			// A uniform scale that makes the image as tall as ViewportSize.y of the viewport; for
			// example, an image 4 units tall and a display height of 2 units gives 0.5.
			var displayScale = displayDistance.y / imageOriginalSize.y;
			var imageScale = new Vector3(displayScale, displayScale, displayScale);

			// Set image in renderer, scale and fix position
			levelImageRenderer.sprite = image;
			levelImageRenderer.transform.localScale = imageScale;
			ResetPosition();

			// Fix arrow position scale (consider level size - minimap size ratio!)
			var levelSize = levelBounds.size;
			var displaySize = levelImageRenderer.bounds.size;
			// Scales each axis separately, with world x mapped to image width and world z to image
			// height; for example, a 200 m level shown 2 units wide gives 0.01, so a car 50 m east
			// of centre sits 0.5 units to the right.
			minimapContentScale = new Vector3(displaySize.x / levelSize.x, 
				1.0f, displaySize.y / levelSize.z);
		}

		void ResetPosition() {
			var imageBounds = levelImageRenderer.bounds;

			// Root transform should never move, we keep it at the ViewportPosition
			transform.position = worldPosition;

			// Now we move it child transform to determined lerping.
			var contentPos = new Vector3(
				worldPosition.x + imageBounds.extents.x,
				worldPosition.y - imageBounds.extents.y,
				worldPosition.z);

			// ViewportAnchor picks which image point sits at ViewportPosition: (0,0) puts the
			// min-x, max-y corner there, (1,1) the max-x, min-y corner, and values in between
			// slide linearly.
			contentRoot.transform.position = new Vector3(
				Mathf.Lerp(contentPos.x, contentPos.x - imageBounds.size.x, ViewportAnchor.x),
				Mathf.Lerp(contentPos.y, contentPos.y + imageBounds.size.y, ViewportAnchor.y),
				worldPosition.z);

			// Display the image higher than the arrows
			levelImageRenderer.transform.localPosition = new Vector3(0, 0, 1.5f);
		}

		void Draw() {
			for (var i = 0; i < cars.Count; i++) {
				var car = cars[i];
				var spriteRenderer = spriteRenderersByCar[car];

				if (car.VehicleDamage.IsBroken) {
					// ConfigureArrow runs right after this and gives broken cars BrokenColor.
					spriteRenderer.color = Color.gray;
				}

				ConfigureArrow(car);
			}

			// Configure arrow for player car
			ConfigureArrow(PlayerCar);
		}

		private void ConfigureArrow(Car car) {
			var spriteRenderer = spriteRenderersByCar[car];

			if (car.VehicleDamage.IsBroken) {
				spriteRenderer.color = BrokenColor;
			}

			var diff = car.transform.position - levelBounds.center;
			diff.Scale(minimapContentScale);

			// Height is dropped: the x offset becomes the arrow's local x and the z offset its
			// local y.
			spriteRenderer.transform.localPosition = new Vector3(diff.x, diff.z, 0.0f);

			var heading = car.transform.rotation.eulerAngles.y;
			// Yaw about world up becomes a roll about the arrow's z axis, with the sign flipped.
			spriteRenderer.transform.localRotation = Quaternion.Euler(0, 0, -heading);

		}

		public void RegisterCar(Car car) {
			cars.Add(car);
			// The count is read after Add, so the first registered car gets colour index 0.
			spriteRenderersByCar[car] = CreateIndicator(GetColor(cars.Count - 1));
		}

		public void UnregisterCar(Car car) {
			// Unknown cars are ignored, and the remaining cars keep their colours, so a later
			// registration can reuse an index already in use.
			if (cars.Contains(car)) {
				cars.Remove(car);
				var spriteRenderer = spriteRenderersByCar[car];
				Destroy(spriteRenderer.gameObject);
				spriteRenderersByCar.Remove(car);
			}
		}
	}
}
