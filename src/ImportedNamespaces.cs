// Namespaces that first-commit files import with a using directive but take no type from: what they use
// lives elsewhere in this build. Declaring them keeps those directives valid; each line names its importers.
// (Removing the using lines from those files would do the same.)

namespace Analytics { }                     // HUD/UIRaceModeContext.cs, HUD/UIPostCombatNetworkContext.cs
namespace Binding.Unity { }                 // UILoadingScreenContext.cs
namespace CarsTrial.Client { }          // SyncMultiplayer/SmartfoxEventsNOOPHandler.cs
namespace Common.Data { }                   // HUD/UIRaceStatsContext.cs
namespace Context { }                       // UIInGameMenuContext.cs
namespace Core.Settings { }                 // GameInput/InputManager.NOW.cs
namespace CR.Scripts.UI.Multiplayer { }     // XDSRaceModeState.cs
namespace Custom.Coroutines { }             // GamePrefs.cs
namespace Dyno { }                          // GarageCatalogList.cs
namespace Ecs.Core { }                  // SyncMultiplayer/MasterPacketsHandlerSystem.cs
namespace Event { }                         // GamePrefs.cs
namespace Framework.SelfSingleton { }       // GarageCatalogList.cs (alias SelfSingleton)
namespace GameHotkeys { }                   // UIGeneralSettingsContext.cs
namespace GameLogic { }                     // GameConsole.cs
namespace GameMenu { }                      // UIGeneralSettingsContext.cs
namespace GameOverlay.Biometric { }         // HUD/UIRaceStatsContext.cs
namespace GameOverlay.Notifications { }     // SyncMultiplayer/NetGameSubroomsSystem.cs
namespace Gameplay { }                      // UIMainMenuContext.cs
namespace GameplayUI.Core.Gameplay { }      // UISelectAxisContext.2.cs
namespace Garage { }                        // GamePrefs.cs
namespace GLib { }                          // RoomData.cs, TrackSubItem.cs
namespace GpuExtensions { }                 // GarageCatalogList.cs
namespace InAppPurchaseWrapperBase { }      // GamePrefs.cs (nothing in src buys in-app)
namespace InputConfigurator { }             // UIMainMenuContext.cs, UIMessageWithTitleContext.cs
namespace Localization { }                  // UIXDSPreCombatContext.cs, UIXDSPreCombatWheelsContext.cs
namespace MobAttributes { }             // SyncMultiplayer/MasterPacketsHandlerSystem.cs
namespace ModernMenu.UI { }                 // GameOverlay/SteamOverlay.cs
namespace NetworkExtensions { }         // UINetworkRoomsContext.cs
namespace Nurse { }                         // GameOverlay/TextFilterManagers.cs
namespace PrineNor { }                  // UIPostCombatContext.cs, UIPostCombatCustomEventContext.cs
namespace RacesData { }                 // SyncMultiplayer/NetworkGame.cs
namespace RSDesigner.Multiplayer { }        // CreateRoomParamsList.cs
namespace Server { }                        // PrefsModels/OneCarSettingsModel.cs, PrefsModels/PrefsEventsData.cs
namespace Services { }                      // TrackSubItem.cs
namespace SignalsAndClicks.Data { }     // UINetworkRoomsContext.cs
namespace Social.Quests { }                 // PrefsModels/PrefsEventsData.cs
namespace SolreLia.AI { }               // HUD/UIRaceNetworkModeContext.cs
namespace SyncMultiplayer.Data { }      // SyncMultiplayer/NetworkPlayer.cs
namespace Tracks { }                    // SyncMultiplayer/NetGameSubroomsSystem.cs
namespace TrackUI.TrackDescription { }      // CreateRoomParamsTrackSelectorItemController.cs (alias TrackDescription)
namespace UI.Pages { }                      // UIMessageWithTitleContext.cs
namespace UI.Utils { }                      // UIMainMenuContext.cs, UIMessageWithTitleContext.cs
namespace UIElements { }                    // UIViewingReplayContext.cs
namespace Uins.Dialogs { }                  // GarageCatalogList.cs
namespace UnityCustomUtils.Extensions { }   // GarageCatalogList.cs
namespace Utils.Extensions { }              // UISelectAxisContext.2.cs
namespace Zip { }                           // PCStorageSystem.cs, PCPrefsStorageSystem.cs
