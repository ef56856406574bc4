/*
 * Grows a pool by cloning a template under the template's parent until it holds allocateCount
 * items and runs Constructor on each new clone. It then runs Deactivate on every item past
 * allocateCount and never removes items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GOPool
{
    public static void Allocate<T>(T template, ref List<T> pool, int allocateCount, Action<T> Constructor, Action<T> Deactivate) where T: MonoBehaviour
    {
        while (allocateCount > pool.Count)
        {
            var obj = UnityEngine.Object.Instantiate(template, template.transform.parent);
            pool.Add(obj);
            Constructor?.Invoke(obj);
        }

        if (Deactivate != null)
        {
            for (int i = allocateCount; i < pool.Count; i++)
                Deactivate(pool[i]);
        }
    }
}
