using System;
using System.Collections.Generic;
using System.Reflection;

// Reflection with a cache: the members of a type by binding flags (hotkey methods of screens, sound fields,
// camera settings), and the concrete types of the game that implement an interface.
public static class DynamicTypesManager
{
	private static readonly Dictionary<KeyValuePair<Type, BindingFlags>, MethodInfo[]> m_methods = new Dictionary<KeyValuePair<Type, BindingFlags>, MethodInfo[]>();
	private static readonly Dictionary<KeyValuePair<Type, BindingFlags>, FieldInfo[]> m_fields = new Dictionary<KeyValuePair<Type, BindingFlags>, FieldInfo[]>();
	private static readonly Dictionary<KeyValuePair<Type, BindingFlags>, PropertyInfo[]> m_properties = new Dictionary<KeyValuePair<Type, BindingFlags>, PropertyInfo[]>();
	private static readonly Dictionary<Type, Type[]> m_interfaced = new Dictionary<Type, Type[]>();

	public static MethodInfo[] GetCachedMethods(Type type, BindingFlags flags)
	{
		var key = new KeyValuePair<Type, BindingFlags>(type, flags);
		MethodInfo[] methods;
		if (!m_methods.TryGetValue(key, out methods))
		{
			methods = type.GetMethods(flags);
			m_methods[key] = methods;
		}
		return methods;
	}

	public static FieldInfo[] GetCachedFields(Type type, BindingFlags flags)
	{
		var key = new KeyValuePair<Type, BindingFlags>(type, flags);
		FieldInfo[] fields;
		if (!m_fields.TryGetValue(key, out fields))
		{
			fields = type.GetFields(flags);
			m_fields[key] = fields;
		}
		return fields;
	}

	public static PropertyInfo[] GetCachedProperties(Type type, BindingFlags flags)
	{
		var key = new KeyValuePair<Type, BindingFlags>(type, flags);
		PropertyInfo[] properties;
		if (!m_properties.TryGetValue(key, out properties))
		{
			properties = type.GetProperties(flags);
			m_properties[key] = properties;
		}
		return properties;
	}

	// the game's non-abstract classes that implement T
	public static Type[] GetInterfacedTypes<T>()
	{
		Type target = typeof(T);
		Type[] types;
		if (!m_interfaced.TryGetValue(target, out types))
		{
			var found = new List<Type>();
			foreach (Type type in target.Assembly.GetTypes())
			{
				if (type.IsClass && !type.IsAbstract && target.IsAssignableFrom(type))
					found.Add(type);
			}
			types = found.ToArray();
			m_interfaced[target] = types;
		}
		return types;
	}
}
