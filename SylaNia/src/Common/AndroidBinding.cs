/*
 * Copies a source property's value onto a property of an Android target and picks the method by
 * the target's declared type. If the types match, the value is assigned as is. If the target is a
 * string, the value is converted. If the target is a generic type, a new collection is built. If
 * the target is an adapter, the adapter is refilled. The base MVVMBinding supplies the _source and
 * _target wrappers. Every write to the target goes through Activity.RunOnUiThread, so the
 * constructor stores the activity before the first UpdateView.
 */
using Android.App;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using Android.Widget;

namespace Common
{
    public class AndroidBinding : MVVMBinding
    {
        /// <summary>
        /// Activity whose UI thread receives each target write. It is assigned only after the base
        /// constructor has run.
        /// </summary>
        private Activity _activity;

        public AndroidBinding(Activity activity,
                              INotifyPropertyChanged source,
                              string sourcePropertyBase,
                              string sourcePropertySub,
                              object target,
                              string targetProperty,
                              string targetUpdated = null) : base(source,
                                                                 sourcePropertyBase,
                                                                 sourcePropertySub,
                                                                 target,
                                                                 targetProperty,
                                                                 targetUpdated)
        {
            _activity = activity;
            // Pushes the initial value once the activity is stored.
            UpdateView();
        }

        protected override void UpdateView()
        {
            #region "Property To Property"
            // A sub-property named on a collection is no property of the collection type, so it has
            // no PropertyInfo here and the collection cases below take it.
            if (_target.PropertyInfo.PropertyType == _source.PropertyInfo?.PropertyType)
            {
                _activity.RunOnUiThread(() =>
                {
                    _target.PropertyValue = _source.PropertyValue;
                });
            }
            #endregion
            #region "Property To String"
            else if (_target.PropertyInfo.PropertyType == typeof(string))
            {
                _activity.RunOnUiThread(() =>
                {
                    // A null source value gives a null string here rather than an exception.
                    _target.PropertyValue = _source.PropertyValue?.ToString();
                });
            }
            #endregion
            #region "Collection To Collection"
            else if (_target.PropertyInfo.PropertyType.IsGenericType)
            {
                // Builds a new instance of the target's declared type, so the target receives a
                // fresh collection. Activator.CreateInstance needs a public parameterless
                // constructor on that type.
                dynamic targetCollection = Activator.CreateInstance(_target.PropertyInfo.PropertyType);
                dynamic sourceCollection = _source.PropertyBaseValue;
                // Only the first generic argument is treated as the element type. For example,
                // with a List<Person> and sub-property Name, each Person's Name is copied; when no
                // such property exists, the elements themselves are copied. A non-generic source
                // gives an empty array, and the target gets an empty collection.
                Type[] genericArguments = sourceCollection.GetType().GetGenericArguments();

                if(genericArguments.Count() > 0)
                {
                    PropertyInfo prop = genericArguments[0].GetProperty(_source.PropertySub);

                    if (prop != null)
                    {
                        for (int i = 0; i < Enumerable.Count(sourceCollection); i++)
                        {
                            dynamic p = prop.GetValue(Enumerable.ElementAt(sourceCollection, i), null);
                            targetCollection.Add(p);
                        }
                    }
                    else
                    {
                        for(int i = 0; i < Enumerable.Count(sourceCollection); i++)
                        {
                            targetCollection.Add(Enumerable.ElementAt(sourceCollection, i));
                        }
                    }
                }

                // The collection is filled off the UI thread, and only the final assignment is
                // marshalled.
                _activity.RunOnUiThread(() =>
                {
                    _target.PropertyValue = targetCollection;
                });
            }
            #endregion
            #region "Collection To Adaptor"
            else if (_target.PropertyInfo.PropertyType.IsAssignableFrom(typeof(ArrayAdapter)))
            {
                // The adapter already held by the target is refilled in place rather than
                // replaced.
                dynamic adapter = _target.PropertyValue;
                dynamic sourceCollection = _source.PropertyBaseValue;
                Type type = sourceCollection.GetType();

                // Only generic sources, or types that DataView can be assigned to, are copied. Any
                // other source leaves the adapter unchanged.
                if (type.IsGenericType || type.IsAssignableFrom(typeof(DataView)))
                {
                    _activity.RunOnUiThread(() =>
                    {
                        // Clearing first keeps the adapter to the current source contents, without
                        // entries left from earlier updates.
                        adapter.Clear();

                        for (int i = 0; i < Enumerable.Count(sourceCollection); i++)
                        {
                            if (_source.PropertySub.Equals(string.Empty))
                            {
                                dynamic newValue = Enumerable.ElementAt(sourceCollection, i);
                                adapter.Add(newValue);
                            }
                            else
                            {
                                // Reads the named sub-property through each element's runtime
                                // type, not a shared element type.
                                dynamic newValue = Enumerable.ElementAt(sourceCollection, i).GetType().GetProperty(_source.PropertySub).GetValue(Enumerable.ElementAt(sourceCollection, i), null);
                                adapter.Add(newValue);
                            }

                        }
                    });
                }
            }
            #endregion
        }
    }
}
