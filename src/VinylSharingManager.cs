using System;
using System.Collections.Generic;
using DI;
using VinylSystem;

// Shares the vinyls of the garage car: "vinyls_export <name>" writes the current preset (or the car's layers),
// "vinyls_import <name>" adds a file as a new preset of the current car and puts it on the car.
public class VinylSharingManager : BaseSharingConsole
{
    protected override string commandsPrefix => "vinyls";

    protected override string fileExtension => "vinyls";

    protected override void Export(string name)
    {
        GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
        int carId = prefs.globals.lastCarId;
        CarVisualManager.VisualSettings vs = prefs.carSettings.GetVisualForCar(carId);
        CarVilylsInfo vinylsInfo = prefs.carSettings.GetVinylsInfoForCar(carId);

        CarVilylsInfo.VinylPreset preset = vinylsInfo.GetPreset(vs.vinylPresetId);
        if (preset == null)
        {
            preset = new CarVilylsInfo.VinylPreset { id = -1, time = DateTime.Now.ToBinary(), layers = vs.vinylLayers };
        }
        if (preset.layers == null || preset.layers.Count == 0)
        {
            GameConsole.Print("The car has no vinyls to export");
            return;
        }

        WriteFile(name, preset);
    }

    protected override void Import(string name)
    {
        CarVilylsInfo.VinylPreset shared = ReadFile<CarVilylsInfo.VinylPreset>(name);
        if (shared == null)
        {
            return;
        }

        // only vinyls this game has, no more than a livery may hold
        var layers = new List<VinylLayer>();
        int maxLayers = VinylSystemConfig.config.maxLayersCount;
        if (shared.layers != null)
        {
            foreach (VinylLayer layer in shared.layers)
            {
                if (layer != null && layers.Count < maxLayers && VinylMetaProvider.instance.meta.GetVinylById(layer.rawId) != null)
                {
                    layers.Add(layer.Copy());
                }
            }
        }
        if (layers.Count == 0)
        {
            GameConsole.Print("The file holds no vinyls of this game");
            return;
        }

        GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
        int carId = prefs.globals.lastCarId;
        CarVilylsInfo vinylsInfo = prefs.carSettings.GetVinylsInfoForCar(carId);
        if (vinylsInfo.GetPresetsList().Count >= UIVinylsContext.MaxSlotsCount)
        {
            GameConsole.Print("All " + UIVinylsContext.MaxSlotsCount + " vinyl slots of the car are taken: remove one first");
            return;
        }

        CarVilylsInfo.VinylPreset preset = vinylsInfo.CreatePreset();
        preset.layers = layers;
        vinylsInfo.AddPreset(preset);

        CarVisualManager.VisualSettings vs = prefs.carSettings.GetVisualForCar(carId);
        vs.vinylPresetId = preset.id;
        vs.vinylLayers.Clear();
        foreach (VinylLayer layer in layers)
        {
            vs.vinylLayers.Add(layer.Copy());
        }
        DependencyInjector.Resolve<CarVisualManager>().SaveVisualSettingsForCar(carId, vs);

        GarageCar3dViewContext car3dView = UnityEngine.Object.FindObjectOfType<GarageCar3dViewContext>();
        if (car3dView != null)
        {
            car3dView.ApplyCustomization(CarVisualManager.CustomizationFlags.Vinyls, vs);
        }

        GameConsole.Print("Imported " + layers.Count + " vinyl layer(s) as preset " + preset.id);
    }
}
