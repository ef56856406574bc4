using System.Collections.Generic;
using DB;
using DB.Meta;
using LocalCaching.Model;

namespace LocalCaching.Manager
{
	// Keeps the setups of each car with their measured statistics, so the garage measures a setup once.
	// A setup is measured again after its tuning changes (ClearCarProfile).
	public static class CarProfileCacheManager
	{
		private static readonly Dictionary<int, List<CarProfileProxy>> s_cache = new Dictionary<int, List<CarProfileProxy>>();

		// the setups of the car, in the order of the database
		public static List<CarProfileProxy> GetProfileList(BaseModel model, PlayerCarFactory carFactory, int carId)
		{
			if (s_cache.TryGetValue(carId, out List<CarProfileProxy> list))
			{
				return list;
			}

			list = new List<CarProfileProxy>();
			if (model == null)
			{
				return list;
			}
			foreach (PlayerCarProfile profile in model.QueryRecordsByColumnValue<PlayerCarProfile>("carId", carId, x => x.carId == carId))
			{
				var proxy = new CarProfileProxy(profile);
				RaceCar car = carFactory?.GetCalculationCar(carId, profile.id);
				if (car != null)
				{
					proxy.RecalculateAll(car.pelvaLix, CarProfileProxy.InternationalUnits.KmH);
					proxy.RecalculateAll(car.pelvaLix, CarProfileProxy.InternationalUnits.MpH);
				}
				list.Add(proxy);
			}
			s_cache[carId] = list;
			return list;
		}

		// forgets the statistics of the cars that have the setup
		public static void ClearCarProfile(int profileId)
		{
			var cars = new List<int>();
			foreach (KeyValuePair<int, List<CarProfileProxy>> pair in s_cache)
			{
				if (pair.Value.Exists(x => x.id == profileId))
				{
					cars.Add(pair.Key);
				}
			}
			foreach (int carId in cars)
			{
				s_cache.Remove(carId);
			}
		}
	}
}
