/*
 * Only imports namespaces and declares an empty MonoBehaviour, with no fields or behaviour of its
 * own.
 */
using Binding;
using PelvaLix;
using DG.Tweening;
using Dyno;
using Uins.Dialogs;
using GpuExtensions;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityCustomUtils.Extensions;
using UnityEngine;
using UnityEngine.UI;
using LocalizationTable = PelvaLix.Localization.Table;
using SelfSingleton = Framework.SelfSingleton;

public class GarageCatalogList : MonoBehaviour
{
    
}
