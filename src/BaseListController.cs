/*
 * Generic binding target for lists of IBaseListItem entries; it declares no members.
 */
using Binding;
using Binding.Base;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class BaseListController<T> : BaseBindingBehaviourTarget where T : IBaseListItem
{
}
