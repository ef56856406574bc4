using DI;

// Shares the tuning of the garage car's current setup: "setup_export <name>" writes it, "setup_import <name>"
// puts a file's tuning on the same setup of the same car.
public class SetupSharingManager : BaseSharingConsole
{
    // the file: which car and setup the tuning is for, and the tuning
    public class SharedSetup
    {
        public int carId;
        public int profileId;
        public ProfilesInfo.Profile profile;
    }

    protected override string commandsPrefix => "setup";

    protected override string fileExtension => "setup";

    protected override void Export(string name)
    {
        GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
        int carId = prefs.globals.lastCarId;
        int profileId = prefs.carSettings.GetProfileIdForCar(carId);
        ProfilesInfo.Profile profile = prefs.carSettings.GetProfileInfo(profileId);
        if (profile == null)
        {
            GameConsole.Print("The car's setup " + profileId + " is not tuned: nothing to export");
            return;
        }

        WriteFile(name, new SharedSetup { carId = carId, profileId = profileId, profile = profile.Copy() });
    }

    protected override void Import(string name)
    {
        SharedSetup shared = ReadFile<SharedSetup>(name);
        if (shared == null || shared.profile == null)
        {
            return;
        }

        GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
        int carId = prefs.globals.lastCarId;
        if (shared.carId != carId)
        {
            GameConsole.Print("The setup is for car " + shared.carId + ", the garage car is " + carId);
            return;
        }
        int profileId = prefs.carSettings.GetProfileIdForCar(carId);
        if (shared.profileId != profileId)
        {
            GameConsole.Print("The setup is for setup " + shared.profileId + " of the car; select that setup first (now " + profileId + ")");
            return;
        }

        ProfilesInfo.Profile profile = shared.profile.Copy();
        profile.FixId(profileId);
        prefs.carSettings.SetProfileInfo(profileId, profile);
        GameConsole.Print("Imported the tuning of setup " + profileId + "; it applies the next time the car or the dyno loads it");
    }
}
