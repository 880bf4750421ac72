/*
 * Holds one object's property updaters and drives them. Update passes each updater the object's id
 * and debug flag; updaters registered by index receive their key, and the rest receive 0. Reset
 * walks the public fields of a MonoBehaviour by reflection, recursing into property groups, and
 * names and resets each property with a slash-separated path.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MelreNix.Soundfield
{
    internal class MLPropertiesManager<T>
    {
        private Dictionary<int, MLPropertyUpdaterBase> mPropertiesWithIndex = new Dictionary<int, MLPropertyUpdaterBase>();
        private List<MLPropertyUpdaterBase>            mProperties          = new List<MLPropertyUpdaterBase>();

        internal int  id;
        internal bool debugEnable;

        internal void RegisterPropertyUpdaterWithIndex(int index, MLPropertyUpdaterBase property)
        {
            // Dictionary.Add throws on a repeated index, so each index can be registered once.
            mPropertiesWithIndex.Add(index, property);
        }

        internal void RegisterPropertyUpdater(MLPropertyUpdaterBase property)
        {
            mProperties.Add(property);
        }

        internal void ResetPropertyGroupFields(string path, PropertyGroup propertyGroup, MonoBehaviour monoBehavior)
        {
            FieldInfo[] PropertyFields = propertyGroup.GetType().GetFields();
            foreach (var field in PropertyFields)
            {
                // A field is a group when PropertyGroup is its type's parent or grandparent; any
                // other field is cast to PropertyBase, so groups may hold only properties and
                // groups.
                if (field.FieldType.BaseType.BaseType == typeof(PropertyGroup) || field.FieldType.BaseType == typeof(PropertyGroup))
                {
                    // Reset("/Obj", mb) with group field levels holding property main resets main
                    // with path "/Obj/levels".
                    ResetPropertyGroupFields(path + "/" + field.Name, (PropertyGroup)field.GetValue(propertyGroup), monoBehavior);
                }
                else
                {
                    var propertyBase = (PropertyBase)field.GetValue(propertyGroup);
                    if (propertyBase != null)
                    {
                        propertyBase._propertyName = field.Name;
                        propertyBase.Reset(path);
                    }
                }
            }
        }

        internal void ResetDirtyFlag()
        {
            foreach (var property in mPropertiesWithIndex)
            {
                property.Value.ResetDirtyFlag();
            }

            foreach (var property in mProperties)
            {
                property.ResetDirtyFlag();
            }
        }

        internal void Reset(string path, MonoBehaviour monoBehavior)
        {
            FieldInfo[] Fields = monoBehavior.GetType().GetFields();
            foreach (var field in Fields)
            {
                if (field.FieldType.BaseType.BaseType == typeof(PropertyGroup) || field.FieldType.BaseType == typeof(PropertyGroup))
                {
                    ResetPropertyGroupFields(path + "/" + field.Name, (PropertyGroup)field.GetValue(monoBehavior), monoBehavior);
                }
                else if (field.FieldType.BaseType.BaseType == typeof(PropertyBase))
                {
                    // Reached only for types whose grandparent class is PropertyBase; other public
                    // fields are left alone.
                    var propertyBase = (PropertyBase)field.GetValue(monoBehavior);
                    if (propertyBase != null)
                    {
                        propertyBase._propertyName = field.Name;
                        propertyBase.Reset(path);
                    }
                }
            }
        }

        internal void Update()
        {
            foreach (var property in mPropertiesWithIndex)
            {
                property.Value.Update(property.Key, id, debugEnable);
            }

            foreach (var property in mProperties)
            {
                property.Update(0, id, debugEnable);
            }
        }
    }
}
