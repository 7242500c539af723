/*
 * Gives name-based read and write access to the properties of any object. Dictionaries and
 * ExpandoObjects are handled as key/value maps, and other objects through reflection on their
 * public properties. The constructor builds one entry per existing property. The indexer hands out
 * those entries and adds new ones on demand for dictionary-like instances. For other instances it
 * returns a placeholder whose Value throws PropertyDoesNotExistsException.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;

namespace AppFrm.Core.PropertyHelpers
{
    public class PropertyAccessor
    {
        public PropertyAccessor(dynamic instance)
        {
            _instance = instance;
            // ExpandoObject implements IDictionary<string, object>, so either test sends it down
            // the dictionary path.
            _instanceIsExpandoObjectOrDictionary = instance is ExpandoObject || instance is IDictionary<string, object>;

            if (_instanceIsExpandoObjectOrDictionary)
            {
                // Keys are captured once here, so names added to the instance later are reached
                // only through the indexer's on-demand branch. ToDictionary uses the default
                // case-sensitive string comparison, whatever comparer the source dictionary has.
                _propertyAccessors = (instance as IDictionary<string, object>).ToDictionary(p => p.Key, p => (IPropertyAccessorPropertyInfo)new ExpandoObjectPropertyInfo(instance, p.Key));
            }
            else
            {
                _propertyAccessors = ((Type)instance.GetType()).GetProperties().ToDictionary(p => p.Name, p => (IPropertyAccessorPropertyInfo)new StaticTypePropertyInfo(instance, p));
            }
        }

        private readonly IDictionary<String, IPropertyAccessorPropertyInfo> _propertyAccessors;
        private readonly dynamic _instance;
        private readonly bool _instanceIsExpandoObjectOrDictionary;

        public IPropertyAccessorPropertyInfo this[string key]
        {
            get
            {
                if (_propertyAccessors.ContainsKey(key))
                    return _propertyAccessors[key];

                // property doesnt exists yet, create it (only valid for expando types)
                if (_instanceIsExpandoObjectOrDictionary)
                {
                    // The new entry is cached but adds nothing to the instance. Exists stays false
                    // and Value reads null until the first set. For example, on an empty
                    // ExpandoObject, setting this["Name"].Value to 5 adds the key and makes Exists
                    // true.
                    _propertyAccessors.Add(key, new ExpandoObjectPropertyInfo(_instance, key));
                    return _propertyAccessors[key];
                }

                // This placeholder is not cached, so each lookup of a missing name on a plain
                // object yields a fresh one.
                return new PropertyDoesNotExistsPropertyInfo(key);
            }
        }

        public class StaticTypePropertyInfo : IPropertyAccessorPropertyInfo
        {
            public StaticTypePropertyInfo(object instance, PropertyInfo propertyInfo)
            {
                _instance = instance;
                _propertyInfo = propertyInfo;
            }

            private readonly object _instance;
            private readonly PropertyInfo _propertyInfo;

            public bool Exists
            {
                get { return true; }
            }

            public object Value
            {
                get
                {
                    return _propertyInfo.GetValue(_instance, null);
                }
                set
                {
                    // Reflection throws here if the property has no setter or the value's type
                    // does not fit the property.
                    _propertyInfo.SetValue(_instance, value);
                }
            }
        }

        public class ExpandoObjectPropertyInfo : IPropertyAccessorPropertyInfo
        {
            public ExpandoObjectPropertyInfo(IDictionary<string, object> instance, string propertyName)
            {
                _instance = instance;
                _propertyName = propertyName;
            }

            private IDictionary<string, object> _instance;
            private readonly string _propertyName;

            public bool Exists
            {
                get
                {
                    return _instance.ContainsKey(_propertyName);
                }
            }

            public object Value
            {
                get
                {
                    if (!Exists)
                        return null;

                    return _instance[_propertyName];
                }
                set
                {
                    // Writing chooses between update and add, so setting a missing name creates it
                    // on the instance.
                    if (Exists)
                    {
                        _instance[_propertyName] = value;
                    }
                    else
                    {
                        _instance.Add(_propertyName, value);
                    }
                }
            }
        }

        public class PropertyDoesNotExistsPropertyInfo : IPropertyAccessorPropertyInfo
        {
            public PropertyDoesNotExistsPropertyInfo(String propertyName)
            {
                _propertyName = propertyName;
            }

            private readonly string _propertyName;

            public bool Exists
            {
                get
                {
                    return false;
                }
            }

            public object Value
            {
                get
                {
                    // Both accessors throw, so a missing name on a plain object cannot be read as
                    // null the way a missing dictionary key is.
                    throw new PropertyDoesNotExistsException(String.Format("The property '{0}' does not exists", _propertyName));
                }
                set
                {
                    throw new PropertyDoesNotExistsException(String.Format("The property '{0}' does not exists", _propertyName));
                }
            }
        }
    }
}
