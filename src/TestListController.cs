/*
 * List view binding TestListItem data to TestItemController rows, nothing added.
 */
using Binding.Base;
using UnityEngine;
using UnityEngine.Serialization;

public class TestListController : ListView<TestListItem, TestItemController>
{ }
