/*
 * Keeps a virtual coin balance in PlayerPrefs and exposes static events for balance changes and
 * purchase results. Callers use AddCoins, SpendCoins and GetCoins. Each change is saved at once
 * and reported as the old and new amounts. IapPurschase only raises OnIapComplete with the item
 * id.
 */
using UnityEngine;

public class SfpAPI : MonoBehaviour
{
	const string C_VC_AMOUNT = "sf.vc.amount";

    public static event System.Action<string> OnIapCancelled;
    public static event System.Action<string> OnIapComplete;
    public static event System.Action<string> OnIapFailed;

	/// <summary>
	/// Arguments are the balance before and after the change.
	/// </summary>
	public static event System.Action<int, int> OnCoinChange;

	public static void AddCoins(int amount)
	{
		// Zero or negative amounts are ignored, so a negative amount can never lower the balance.
		if (amount <= 0)
		{
			return;
		}

		int currAmount = PlayerPrefs.GetInt(C_VC_AMOUNT, 0);
		PlayerPrefs.SetInt(C_VC_AMOUNT, currAmount + amount);
		PlayerPrefs.Save();
		
		if (OnCoinChange != null)
		{
			OnCoinChange(currAmount, currAmount + amount);
		}
	}
	
	public static int GetCoins()
	{
		return PlayerPrefs.GetInt(C_VC_AMOUNT, 0);
	}
	
	/// <summary>
	/// With a balance of 10, SpendCoins(15) changes nothing and raises no event. SpendCoins(4)
	/// leaves 6 and raises OnCoinChange(10, 6).
	/// </summary>
	public static void SpendCoins(int amount)
	{
		if (amount <= 0)
		{
			return;
		}
		
		int currAmount = GetCoins();
		if (amount > 0 && amount <= currAmount)
		{
			PlayerPrefs.SetInt(C_VC_AMOUNT, currAmount - amount);
			PlayerPrefs.Save();

			if (OnCoinChange != null)
			{
				OnCoinChange(currAmount, currAmount - amount);
			}
		}
	}

    public static void IapPurschase(string itemID)
	{
        if (OnIapComplete != null)
        {
            OnIapComplete(itemID);
        }
	}
	
	public static void TrackItemSell(string item, int quantity, int coinPrice)
	{
	}
	
	public static void TrackItemBuy(string item, int quantity, int coinPrice)
	{
	}
	
	public static void TrackLevel(int lvl)
	{
	}

	public static void TrackEvent(int lvl)
	{
	}

	public static void TrackEvent(string eventName, string paramName, string paramValue, string varName, double varVal)
	{
	}
}
