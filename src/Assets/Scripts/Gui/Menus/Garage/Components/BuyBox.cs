using RenviRel.Management.CarManagement.Upgrading;
using AwesomeEngine.Gui.Components;
using UnityEngine;


namespace RenviRel.Gui.Menus.Garage.Components
{
  public class BuyBox : MonoBehaviour
  {
    private const float pulsateFullWaveTime = 2f;

    public System.Collections.Generic.List<BuyBox.BuyBoxDisplay> Displays;
    private System.Collections.Generic.Dictionary<BuyBox.DisplayMode, BuyBox.BuyBoxDisplay> displaysByMode;
    public PriceBox PriceBox;
    public float PulsateTime = 1f;
    public UnityEngine.Vector3 PulsateMinimumScale = new UnityEngine.Vector3(0.8f, 0.8f, 0.8f);
    public UnityEngine.SpriteRenderer SpritePriceLarge;
    public global::AwesomeEngine.Gui.Components.Button ButtonBuy;
    private bool initialized;
    public UnityEngine.Sprite SpriteBuy;
    private UnityEngine.Vector3 startScale;
    private float currentPulsateTime;
    private event BuyBox.BuyClickedHandler OnBuyClicked;

    private void Awake()
    {
      this.Initialize();
    }

    private void Initialize()
    {
      if (this.initialized)
        return;
      this.ButtonBuy.OnClicked += new GuiComponent.OnClickedHandler(this.OnButtonBuyClicked);
      this.startScale = this.transform.localScale;
      this.currentPulsateTime = 2f;
      this.displaysByMode = new System.Collections.Generic.Dictionary<BuyBox.DisplayMode, BuyBox.BuyBoxDisplay>();
      foreach (BuyBox.BuyBoxDisplay current in this.Displays)
        this.displaysByMode[current.DisplayMode] = current;
      this.initialized = true;
    }

    private void OnButtonBuyClicked(global::AwesomeEngine.Gui.Components.GuiComponent sender)
    {
      if (this.OnBuyClicked == null)
        return;
      this.OnBuyClicked();
    }

    public void BindBuyEvent(BuyBox.BuyClickedHandler handler)
    {
      this.OnBuyClicked = null;
      this.OnBuyClicked += handler;
      this.SetButtonSprite(this.SpriteBuy);
    }

    public void Pulsate()
    {
      this.currentPulsateTime = 0.0f;
    }

    public void SetButtonSprite(UnityEngine.Sprite sprite)
    {
      this.ButtonBuy.GetComponent<UnityEngine.SpriteRenderer>().sprite = sprite;
    }

    public void SetProductInformation(global::RenviRel.Management.CarManagement.Upgrading.CarUpgrade carUpgrade)
    {
      string name = carUpgrade.Name;
      int priceDollars = carUpgrade.PriceDollars;
      string priceString = this.GetPriceString(priceDollars);
      this.SetDisplayMode(BuyBox.DisplayMode.Small);
      BuyBox.BuyBoxDisplay display = this.GetDisplay(BuyBox.DisplayMode.Small);
      display.TextName.text = name;
      display.TextPrice.text = priceString;
      display.TextPaywall.text = PaywallTimer.GetTimeString(carUpgrade);
    }

    private string GetPriceString(int price)
    {
      return price <= 0 ? string.Empty : price.ToString();
    }

    protected virtual void Update()
    {
      this.UpdatePulsate();
    }

    private void UpdatePulsate()
    {
      float waveSpeed = 2f / this.PulsateTime;
      this.currentPulsateTime += UnityEngine.Time.deltaTime;
      float waveTime = this.currentPulsateTime * waveSpeed;
      if (waveTime <= 2f)
      {
        float pulsateValue = this.GetPulsateValue(waveTime);
        this.transform.localScale = global::UnityEngine.Vector3.Lerp(this.startScale, this.PulsateMinimumScale, pulsateValue);
      }
      else
        this.transform.localScale = this.startScale;
    }

    private float GetPulsateValue(float time)
    {
      time = -UnityEngine.Mathf.PI / 2f + time * UnityEngine.Mathf.PI;
      return (UnityEngine.Mathf.Sin(time) + 1f) / 2f;
    }

    public void SetDisplayMode(BuyBox.DisplayMode displayMode)
    {
      if (!this.initialized)
        this.Initialize();
      this.Reset();
      foreach (BuyBox.BuyBoxDisplay current in this.displaysByMode.Values)
        current.Root.gameObject.SetActive(displayMode == current.DisplayMode);
      this.Pulsate();
    }

    public void Reset()
    {
      this.ButtonBuy.gameObject.SetActive(true);
      foreach (BuyBox.BuyBoxDisplay current in this.displaysByMode.Values)
        current.Reset();
    }

    public void Clear()
    {
      this.SetDisplayMode(BuyBox.DisplayMode.None);
    }

    public BuyBox.BuyBoxDisplay GetDisplay(BuyBox.DisplayMode displayMode)
    {
      if (!this.displaysByMode.ContainsKey(displayMode))
        return null;
      return this.displaysByMode[displayMode];
    }

    public delegate void BuyClickedHandler();

    public enum DisplayMode
    {
      None,
      LargeHorizontal,
      LargeVertical,
      Small,
    }

    [System.Serializable]
    public class BuyBoxDisplay
    {
      public BuyBox.DisplayMode DisplayMode;
      public UnityEngine.Transform Root;
      public UnityEngine.TextMesh TextName;
      public UnityEngine.TextMesh TextPrice;
      public UnityEngine.TextMesh TextPaywall;

      public void Reset()
      {
        if (this.TextName)
          this.TextName.gameObject.SetActive(true);
        if (this.TextPrice)
          this.TextPrice.gameObject.SetActive(true);
        if (!this.TextPaywall)
          return;
        this.TextPaywall.gameObject.SetActive(true);
      }
    }
  }
}
