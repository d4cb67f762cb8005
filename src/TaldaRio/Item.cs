/*
 * Wraps an item's SFSObject data and reads each field on demand, giving a default or null when its
 * key is missing. Pricing builds on the nullable CostCoins and CostCredits: GetBestCurrency picks
 * a currency, which Currencies may override, then switches to the other currency when the player
 * cannot afford the preferred one. CanBuy and the one-argument GetBestCurrency read the player
 * from GameClient.Instance and give their no-player result when there is none. Equality and
 * hashing use only Id.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
	public class Item : SFSObjectWrapper<Item>
	{
		#region Property

		/// <summary>
		/// When non-empty, the one-argument GetBestCurrency picks an entry from this list through
		/// the player's GetTestANIndex, and that entry replaces the caller's preferred currency.
		/// </summary>
		public List<CurrencyType> Currencies;

		/// <summary>
		/// Holds the Benefits list after its first read, so later reads return the same list even
		/// if the underlying data changes.
		/// </summary>
		private List<Benefit> benefitCache;

		#endregion

		#region Constructors

		public Item(object obj) : base(obj)
		{
			this.EquipmentType = string.Empty;
			this.Currencies = new List<CurrencyType>();
		}

		/// <summary>
		/// Constructor that forces the equipment type.
		/// </summary>
		public Item(object obj, string equipmentType) : base(obj)
		{
			this.EquipmentType = equipmentType;
			this.Currencies = new List<CurrencyType>();
		}
		#endregion
		#region Scope Conversions
		/// <summary>
		/// ScopeFromInt is the inverse for 0 to 2; any other enum value gives -1, which
		/// ScopeFromInt turns into null.
		/// </summary>
		public static int ToInt(ItemScope scope)
		{
			switch(scope)
			{
			case ItemScope.Global:
				return 0;
			case ItemScope.Lobby:
				return 1;
			case ItemScope.Game:
				return 2;
			default:
				return -1;
			}
		}

		public static ItemScope? ScopeFromInt(int scope)
		{
			switch(scope)
			{
			case 0:
				return ItemScope.Global;
			case 1:
				return ItemScope.Lobby;
			case 2:
				return ItemScope.Game;
			default:
				return null;
			}
		}
		#endregion
		#region Properties

		public string EquipmentType
		{
			get;
			private set;
		}

		public int Id
		{
			get
			{
				// A missing id reads as -1, so Equals treats all items of the same type that lack
				// an id as equal.
				return this.GetInt("id", -1);
			}
		}

		public string Title
		{
			get
			{
				return this.GetString("title", string.Empty);
			}
		}

		public string Description
		{
			get
			{
				return this.GetString("description", string.Empty);
			}
		}

		public long? MaxGames
		{
			get
			{
				return this.GetLong("maxGames");
			}
		}

		public long? Duration
		{
			get
			{
				return this.GetLong("duration");
			}
		}
		
		/// <summary>
		/// Null when the item has no coin price; a lifted comparison against null is false, which
		/// GetLowestCurrency and CanBuy rely on.
		/// </summary>
		public int? CostCoins
		{
			get
			{
				return this.GetInt("costCoins");
			}
		}

		public int? CostCredits
		{
			get
			{
				return this.GetInt("costCredits");
			}
		}

		public int CoinsPrice
		{
			get
			{
				return this.GetInt("costCoins", 0);
			}
		}

		public int CreditsPrice
		{
			get
			{
				return this.GetInt("costCredits", 0);
			}
		}

		public int DiscountCoins
		{
			get
			{
				return this.GetInt("discountCoins", 0);
			}
		}

		public int DiscountCredits
		{
			get
			{
				return this.GetInt("discountCredits", 0);
			}
		}
		
		public string StoreGraphic
		{
			get
			{
				return this.GetString("storeGraphic");
			}
		}
		
		public ItemScope? Scope
		{
			get
			{
				return this.GetInt("scope").Then(ScopeFromInt);
			}
		}

		public bool IsEquipable
		{
			get
			{
				return this.GetBool("equipable", false);
			}
		}

		public List<Benefit> Benefits
		{
			get
			{
				if (this.benefitCache != null)
					return this.benefitCache;
				
				// A missing key gives an empty list rather than null.
				this.benefitCache = !this.ContainsKey("benefits") ? new List<Benefit>() : SFSObjectWrapper<Benefit>.CreateFromArray(this.GetCollection("benefits", new SFSArray()));
				
				return this.benefitCache;
			}
		}

		public string[] EquipmentTypes
		{
			get
			{
				return this.ContainsKey("equipmentTypes") ? this.GetStringArray("equipmentTypes", new string[0]) : new string[0];
			}
		}

		#endregion

		#region public Methods

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// Requires the exact same runtime type, so an Item and a subclass instance with the
			// same Id are not equal.
			return this.GetType() == obj.GetType() && this.Id == ((Item)obj).Id;
		}

		public override int GetHashCode()
		{
			return this.Id;
		}

		public CurrencyType GetLowestCurrency()
		{
			// Compares raw amounts: coins 100 and credits 5 gives Credits. If either cost is null
			// the comparison is false, so Credits is returned.
			return this.CostCoins <= this.CostCredits ? CurrencyType.Coins : CurrencyType.Credits;
		}

		public long? GetCost(CurrencyType currency)
		{
			return (currency == CurrencyType.Credits) ? (long?)this.CostCredits : (long?)this.CostCoins;
		}

		/// <summary>
		/// Gets the best currency based on the player or current settings, requires user to be setuo
		/// </summary>
		public Pair<CurrencyType, long> GetBestCurrency(CurrencyType preferedCurrecncy)
		{
			if(GameClient.Instance != null && GameClient.Instance.Player != null)
			{
				var user = GameClient.Instance.Player.UserVariables;

				if(this.Currencies != null && this.Currencies.Count > 0)
				{
					preferedCurrecncy = Currencies[user.GetTestANIndex(Currencies.Count)];
				} 

				return this.GetBestCurrency(user, preferedCurrecncy);
			}

			// With no player the preferred currency is kept, and a missing cost is reported as 0.
			return new Pair<CurrencyType, long>(preferedCurrecncy, this.GetCost(preferedCurrecncy) ?? 0);
		}

		public Pair<CurrencyType, long> GetBestCurrency(UserVariables user, CurrencyType preferedCurrecncy)
		{
			long cost = this.GetCost(preferedCurrecncy) ?? 0;

			// Switches only when the item is affordable in some currency but not the preferred
			// one: costs of 100 coins and 5 credits, with 50 coins and 10 credits held, start from
			// Coins, fail HasEnoughCurrency, and return Credits with cost 5.
			if(CanBuy() && !user.HasEnoughCurrency(preferedCurrecncy, cost))
			{
				var prefCurr =  CurrencyTypeConv.Inverse(preferedCurrecncy);
				return new Pair<CurrencyType, long>(prefCurr, this.GetCost(prefCurr) ?? 0);
			}
			else
			{
				return new Pair<CurrencyType, long>(preferedCurrecncy, cost);
			}
		}

		public bool CanBuy()
		{
			if(GameClient.Instance != null && GameClient.Instance.Player != null)
				return this.CanBuy(GameClient.Instance.Player.UserVariables);
			else
				return false;
		}

		public bool CanBuy(UserVariables user)
		{
			// A null cost makes its side false, so an item priced only in credits is affordable
			// only through user.Credits.
			return this.CostCoins <= user.Coins || this.CostCredits <= user.Credits;
		}

		public static IComparer<Item> PowerUpPreferedSort()
		{
			return new PowerUpCoinsCreditsSort();
		}

		#endregion

		#region Private Methods

		private class PowerUpCoinsCreditsSort : IComparer<Item>
		{
			public int Compare(Item x, Item y)
			{
				// Builds the result from four comparisons in this order: whether each item has a
				// coin cost, the coin amounts, whether each has a credit cost, then the credit
				// amounts, with missing amounts read as 0.
				Comparison compare = ~Comparison.Of(x.CostCoins.HasValue, y.CostCoins.HasValue) |
										~Comparison.Of(x.CostCoins.GetValueOrDefault(), y.CostCoins.GetValueOrDefault()) |
										~Comparison.Of(x.CostCredits.HasValue, y.CostCredits.HasValue) |
										~Comparison.Of(x.CostCredits.GetValueOrDefault(), y.CostCredits.GetValueOrDefault());
				
				return compare.Ord;
			}
		}
		
		public override string ToString()
		{
			string equipmentTypes = string.Empty;
			
			foreach(string s in EquipmentTypes)
			{
				equipmentTypes += s + ";";
			}
			
			// The id slot shows GetHashCode, which is Id, and the equipment slot shows
			// EquipmentTypes joined with trailing semicolons.
			return string.Format("<{0} id: {1}, EquipmentType: {2}, costCoins: {3}, costCredist: {4}>",
				this.GetType(), this.GetHashCode(), equipmentTypes,
				this.CostCoins, this.CostCredits);
		}
		#endregion
	}
}
