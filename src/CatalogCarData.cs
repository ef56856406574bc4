/*
 * Holds a catalog car together with its id, copied from it at construction.
 */
using DB.Meta;

public class CatalogCarData {
	public PlayerCar playerCar;
	public int carId;

	public CatalogCarData(PlayerCar car) {
		playerCar = car;
    	carId = car.id;
	}
}
