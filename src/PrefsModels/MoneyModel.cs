/*
 * Stores the player's coins and rating points in ObscuredInt fields. They start from
 * GlobalGameSettings values, and PostLoad adds a one-time Gold DLC bonus. Setters ignore unchanged
 * values, raise OnMoneyChanged with the new amount and currency, then call Save; GetMoney and
 * SetMoney route by ECurrencyType.
 */
using System;
using PelvaLix;
using CodeStage.AntiCheat.ObscuredTypes;
using DB;
using DB.Meta;
using DI;
using SimpleJSON;

namespace PrefsModels
{
	public class MoneyModel : BasePrefsModel
	{
		public bool isDLCMoneyApplied;

		private ObscuredInt m_moneyCoins;

		private ObscuredInt m_ratingPoints;

		public int coins
		{
			get
			{
				return m_moneyCoins;
			}
			set
			{
				// Negative amounts are dropped silently: with 100 coins, setting -5 leaves 100 and
				// raises nothing. Rating points have no such floor.
				if (value >= 0 && (int)m_moneyCoins != value)
				{
					m_moneyCoins = value;
					this.OnMoneyChanged.Call(value, ECurrencyType.Coins);
					Save();
				}
			}
		}

		public int ratingPoints
		{
			get
			{
				return m_ratingPoints;
			}
			set
			{
				if ((int)m_ratingPoints != value)
				{
					m_ratingPoints = value;
					this.OnMoneyChanged.Call(value, ECurrencyType.RatingPoints);
					Save();
				}
			}
		}

		[JsonIgnore]
		public event Action<int, ECurrencyType> OnMoneyChanged;

		public MoneyModel()
		{
			m_moneyCoins.ApplyNewCryptoKey();
			// The starting balances come from GlobalGameSettings through the DI container, so
			// BaseModel must be resolvable at construction.
			GlobalGameSettings single = DependencyInjector.Resolve<BaseModel>().GetSingle<GlobalGameSettings>();
			m_moneyCoins = single.startCoins;
			m_ratingPoints = single.startRatingPoints;
		}

		public override void PostLoad()
		{
			base.PostLoad();
			ApplyDLCMoney();
		}

		protected override bool CompareRecovePrefs(BasePrefsModel reserveModel)
		{
			MoneyModel moneyModel = reserveModel as MoneyModel;
			if (moneyModel == null)
			{
				return true;
			}
			// Both currencies must match for the reserve to count as equal.
			return coins == moneyModel.coins && (int)m_ratingPoints == (int)moneyModel.m_ratingPoints;
		}

		public void ApplyDLCMoney()
		{
			if (!isDLCMoneyApplied && GameOverlay.Overlay.instance.IsDLCInstalled(GameOverlay.DLCCode.Gold))
			{
				GlobalGameSettings single = DependencyInjector.Resolve<BaseModel>().GetSingle<GlobalGameSettings>();
				// The flag is checked first and set before the coins are added, so the bonus is
				// granted once: 500 coins with goldMoney 1000 become 1500. The explicit Save still
				// records the flag if goldMoney is 0 and the setter skips saving.
				isDLCMoneyApplied = true;
				coins += single.goldMoney;
				Save();
			}
		}

		public int GetMoney(ECurrencyType type)
		{
			// Any type other than RatingPoints maps to coins; SetMoney uses the same rule.
			return (type == ECurrencyType.RatingPoints) ? (int)m_ratingPoints : (int)m_moneyCoins;
		}

		public void SetMoney(ECurrencyType type, int money)
		{
			if (type == ECurrencyType.RatingPoints)
			{
				ratingPoints = money;
			}
			else
			{
				coins = money;
			}
		}
	}
}
