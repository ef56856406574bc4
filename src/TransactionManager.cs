using System;
using System.Collections.Generic;
using Customization;
using DB;
using DB.Meta;
using DI;
using GameOverlay;

// The shop's till: spends the player's money (PrefsModels.MoneyModel) on an item and unlocks it
// (PrefsModels.LocksModel). A purchase is refused when the money is short, when the item is behind a DLC the
// player does not own or an event that is not open, or when the player's level is too low. The price is the
// database's price of the item when the caller asks for less.
public class TransactionManager
{
	public enum UnlockType
	{
		Car,
		Profile,
		Track,
		CarPart,
		CarColor,
		WheelRimColor,
		WheelSpokeColor,
		SmokeColor,
		GlassColor,
	}

	[Dependency] private GamePrefs m_prefs;
	[Dependency] private BaseModel m_model;

	public bool TryToPerformUnlockTransaction(UnlockType type, int id, int cost, ECurrencyType currency)
	{
		return TryToPerformUnlockTransactions(type, new[] { id }, cost, currency);
	}

	// buys all the items at once, for the cost asked (at least the sum of their prices), or none of them
	public bool TryToPerformUnlockTransactions(UnlockType type, int[] ids, int cost, ECurrencyType currency)
	{
		if (ids == null || ids.Length == 0 || cost < 0)
		{
			return Refuse(type, ids, "nothing to buy");
		}

		var toUnlock = new List<int>();
		int price = 0;
		foreach (int id in ids)
		{
			if (!CheckItem(type, id, out int itemPrice, out bool owned, out string reason))
			{
				return Refuse(type, ids, reason);
			}
			if (!owned && !toUnlock.Contains(id))
			{
				toUnlock.Add(id);
				price += itemPrice;
			}
		}

		if (toUnlock.Count == 0)
		{
			// everything is owned already: nothing is spent
			return true;
		}

		price = Math.Max(price, cost);
		int money = m_prefs.money.GetMoney(currency);
		if (money < price)
		{
			return Refuse(type, ids, $"not enough money ({money} < {price})");
		}

		m_prefs.money.SetMoney(currency, money - price);
		foreach (int id in toUnlock)
		{
			m_prefs.locks.RecordUnlock(type, id);
		}

		GameLog.Print(AlertLevel.Notify, "Shop", $"Bought {type} {string.Join(",", toUnlock)} for {new UnlockCost(price, currency)}");
		return true;
	}

	// the coins a race has earned
	public void OnRaceEndAward(int coins)
	{
		if (coins <= 0)
		{
			return;
		}
		m_prefs.money.coins += coins;
		GameLog.Print(AlertLevel.Notify, "Shop", $"Race award: {coins} coins");
	}

	// whether the item may be bought, its database price and whether the player owns it already
	private bool CheckItem(UnlockType type, int id, out int price, out bool owned, out string reason)
	{
		price = 0;
		owned = false;
		reason = null;
		int level = m_prefs.playerProfile.level;

		switch (type)
		{
			case UnlockType.Car:
			{
				PlayerCar car = m_model.GetById<PlayerCar>(id);
				if (car == null || !car.enabled || car.forcedDisable)
				{
					reason = "no such car";
					return false;
				}
				owned = !m_prefs.locks.GetCarLockState(id);
				if (owned)
				{
					return true;
				}
				if (car.eventCode != GameEventCode.None && !Singleton<GameplayEvents>.instance.IsContentAvailable(car.eventCode))
				{
					reason = $"the car comes with the event {car.eventCode}";
					return false;
				}
				if (car.dlcCode != DLCCode.None && !Overlay.instance.IsDLCInstalled(car.dlcCode))
				{
					reason = $"the car comes with the DLC {car.dlcCode}";
					return false;
				}
				int requiredLevel = m_prefs.globals.GetLockLevelForFeature(car.AsGameFeature());
				if (level < requiredLevel)
				{
					reason = $"level {requiredLevel} is required";
					return false;
				}
				price = car.cost;
				return true;
			}
			case UnlockType.Profile:
			{
				PlayerCarProfile profile = m_model.GetById<PlayerCarProfile>(id);
				if (profile == null)
				{
					reason = "no such setup";
					return false;
				}
				owned = !m_prefs.locks.GetProfileLockState(id);
				if (owned)
				{
					return true;
				}
				if (level < profile.requiredLevel)
				{
					reason = $"level {profile.requiredLevel} is required";
					return false;
				}
				price = profile.cost;
				return true;
			}
			case UnlockType.Track:
			{
				Track track = m_model.GetById<Track>(id);
				if (track == null || !track.enabled)
				{
					reason = "no such track";
					return false;
				}
				owned = !m_prefs.locks.GetTrackLockState(id);
				if (owned)
				{
					return true;
				}
				if (track.dlcCode != DLCCode.None && !Overlay.instance.IsDLCInstalled(track.dlcCode))
				{
					reason = $"the track comes with the DLC {track.dlcCode}";
					return false;
				}
				if (level < track.requiredLevel)
				{
					reason = $"level {track.requiredLevel} is required";
					return false;
				}
				price = track.cost;
				return true;
			}
			case UnlockType.CarPart:
			{
				CarPart part = CarPartDatabase.INTERNAL_GetPartById(id);
				if (part == null)
				{
					reason = "no such part";
					return false;
				}
				owned = !m_prefs.locks.GetCarPartLockState(m_prefs.globals.lastCarId, id);
				if (owned)
				{
					return true;
				}
				if (part.DLCCode != DLCCode.None && !Overlay.instance.IsDLCInstalled(part.DLCCode))
				{
					reason = $"the part comes with the DLC {part.DLCCode}";
					return false;
				}
				price = Math.Max(part.price, 0);
				return true;
			}
			default:
				// colours are paid each time they are applied; the caller prices them
				return true;
		}
	}

	private bool Refuse(UnlockType type, int[] ids, string reason)
	{
		GameLog.Print(AlertLevel.Warning, "Shop", $"Purchase of {type} {(ids == null ? "" : string.Join(",", ids))} refused: {reason}");
		return false;
	}
}
