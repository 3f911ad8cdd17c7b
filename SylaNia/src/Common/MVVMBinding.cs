/*
 * Keeps a view-model property, or a property of a child object that a base view-model property
 * holds, in step with a property on a target object in both directions, all by reflection on
 * names. Changes on the source side arrive as PropertyChanged events from the view-model and, when
 * a sub-property is named, from the child, and each one calls UpdateView, which subclasses
 * implement. Changes on the target side arrive through an event on the target that is looked up by
 * name and wired to On_Target_Event. That handler converts the new value to the source property's
 * type and writes it back. The child listener is moved whenever the base property changes, and
 * UnsubscribeEvents removes the handlers that the constructor added.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Common
{
    public abstract class MVVMBinding
    {
        protected BindingSource _source;
        protected BindingTarget _target;
        // The child object listened to for the sub-property; it follows the base value.
        private INotifyPropertyChanged _subViewModel;

        /// <summary>
        /// sourcePropertySub is later compared with Equals, so it must be a non-null string, and an
        /// empty string binds the base property directly. targetUpdated names an event on the
        /// target, and null leaves the binding one-way.
        /// </summary>
        public MVVMBinding(INotifyPropertyChanged source, string sourcePropertyBase, string sourcePropertySub, Object target, string targetProperty, string targetUpdated = null)
        {
            _source = new BindingSource(source, sourcePropertyBase, sourcePropertySub);
            _target = new BindingTarget(target, targetProperty, targetUpdated);
            
            // Subscribe to ViewModel.PropertyChanged events
            _source.Source.PropertyChanged += On_ViewModel_PropertyChanged;
            // This runs after _source is built because it reads the current base value to find the
            // child to listen to.
            SubscribeSubViewModel();

            if (_target.TargetUpdatedEvent != null)
            {
                // The handler is found by name among public methods, and CreateDelegate binds it
                // to the event's handler type, which must accept an object and an
                // EventArgs-derived argument.
                MethodInfo eventHandlerInfo = this.GetType().GetMethod("On_Target_Event");

                Delegate eventHandlerDelegate = Delegate.CreateDelegate(_target.TargetUpdatedEventInfo.EventHandlerType, this, eventHandlerInfo);
                object[] eventAddMethodParams = { eventHandlerDelegate };
                // Invoking the event's add accessor through reflection does what += would do on a
                // statically known event.
                _target.TargetUpdatedEventInfo.AddMethod.Invoke(_target.Target, eventAddMethodParams);
            }
        }

        /// <summary>
        /// Subclasses push the current source value into the target here.
        /// </summary>
        protected abstract void UpdateView();

        private void SubscribeSubViewModel()
        {
            // The old child's listener is removed first, so a replaced child no longer refreshes
            // the view.
            if (_subViewModel != null)
            {
                _subViewModel.PropertyChanged -= On_SubViewModel_PropertyChanged;
                _subViewModel = null;
            }

            // Only when a sub-property is named does the child object get a listener: the child
            // instance that the base property holds now.
            if (!_source.PropertySub.Equals(string.Empty) && _source.PropertyBaseValue is INotifyPropertyChanged)
            {
                _subViewModel = _source.PropertyBaseValue as INotifyPropertyChanged;
                _subViewModel.PropertyChanged += On_SubViewModel_PropertyChanged;
            }
        }

        private void On_ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty or null property name means all properties changed, so the view refreshes for
            // it as well as for the bound base property.
            if (String.Equals(e.PropertyName, _source.PropertyBaseInfo.Name) || String.IsNullOrEmpty(e.PropertyName))
            {
                SubscribeSubViewModel();
                UpdateView();
            }
        }

        private void On_SubViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertySubInfo is null-propagated, so a child type without the named property
            // matches only the all-properties case.
            if (String.Equals(e.PropertyName, _source.PropertySubInfo?.Name) || String.IsNullOrEmpty(e.PropertyName))
            {
                UpdateView();
            }
        }

        public void On_Target_Event(object sender, System.EventArgs e)
        {
            object target_value;

            // Event args that carry a public NewValue property supply the value directly, and
            // other args make the handler read the target property instead.
            PropertyInfo e_property = e.GetType().GetProperty("NewValue");
            
            if (e_property == null)
            {
                target_value = _target.PropertyValue;
            }
            else
            {
                target_value = e_property.GetValue(e);
            }

            object setter_value;
            
            // A string source takes the text form, so an int 42 from the target becomes "42".
            if (_source.PropertyInfo.PropertyType == typeof(System.String))
            {
                setter_value = target_value.ToString();
            }
            else
            {
                try
                {
                    if (target_value is IConvertible)
                    {
                        // For example, ChangeType("12", typeof(int)) yields 12, while values that
                        // are not IConvertible are converted from their ToString text.
                        setter_value = Convert.ChangeType(target_value, _source.PropertyInfo.PropertyType);
                    }
                    else
                    {
                        setter_value = Convert.ChangeType(target_value.ToString(), _source.PropertyInfo.PropertyType);
                    }
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                    // A text that is no value of the property's type, such as an emptied number
                    // field, leaves the property as it was.
                    return;
                }
            }

            _source.PropertyValue = setter_value;
        }

        /// <summary>
        /// Resolves the bound property by name on every access, so values always come from the
        /// current base object and current child.
        /// </summary>
        protected class BindingSource
        {
            INotifyPropertyChanged _source;
            string _propertyBase;
            string _propertySub;

            public INotifyPropertyChanged Source { get { return _source; } }
            public string PropertyBase { get { return _propertyBase; } }
            public string PropertySub { get { return _propertySub; } }

            public System.Reflection.PropertyInfo PropertyBaseInfo { get { return _source.GetType().GetProperty(_propertyBase); } }
            /// <summary>
            /// The sub-property is looked up on the declared type of the base property, not on the
            /// runtime type of the child.
            /// </summary>
            public System.Reflection.PropertyInfo PropertySubInfo { get { return PropertyBaseInfo.PropertyType.GetProperty(_propertySub); } }

            public Object PropertyBaseValue { get { return PropertyBaseInfo.GetValue(_source); } }
            public Object PropertySubValue { get { return PropertySubInfo.GetValue(PropertyBaseValue); } }

            /// <summary>
            /// An empty sub name selects the base property, and any other name selects the child's
            /// property.
            /// </summary>
            public System.Reflection.PropertyInfo PropertyInfo { get { return _propertySub.Equals(String.Empty) ? PropertyBaseInfo : PropertySubInfo; } }
            public Object PropertyValue
            {
                get { return _propertySub.Equals(String.Empty) ? PropertyBaseValue : PropertySubValue; }
                set
                {
                    if (_propertySub.Equals(String.Empty))
                    {
                        PropertyBaseInfo.SetValue(_source, value);
                    }
                    else
                    {
                        // The value is written to whichever child the base property holds at the
                        // moment of the write.
                        PropertySubInfo.SetValue(PropertyBaseValue, value);
                    }
                }
            }

            public BindingSource(INotifyPropertyChanged source, string propertyBase, string propertySub)
            {
                _source = source;
                _propertyBase = propertyBase;
                _propertySub = propertySub;
            }
        }

        /// <summary>
        /// Resolves the target property and the update event by name on the target's runtime type
        /// each time they are read.
        /// </summary>
        protected class BindingTarget
        {
            object _target;
            string _property;
            string _targetUpdatedEvent;

            public object Target { get { return _target; } }
            public string Property { get { return _property; } }

            public System.Reflection.PropertyInfo PropertyInfo { get { return _target.GetType().GetProperty(_property); } }
            public object PropertyValue { get { return PropertyInfo.GetValue(_target); } set { PropertyInfo.SetValue(_target, value); } }

            public string TargetUpdatedEvent { get { return _targetUpdatedEvent; } }
            public EventInfo TargetUpdatedEventInfo { get { return _target.GetType().GetEvent(_targetUpdatedEvent); } }

            public BindingTarget(object target, string property, string targetUpdatedEvent)
            {
                _target = target;
                _property = property;
                _targetUpdatedEvent = targetUpdatedEvent;
            }
        }

        /// <summary>
        /// This detaches every handler the constructor and SubscribeSubViewModel attached.
        /// </summary>
        public void UnsubscribeEvents()
        {
            // Unsubscribe from ViewModel.PropertyChanged events
            _source.Source.PropertyChanged -= On_ViewModel_PropertyChanged;

            if (_subViewModel != null)
            {
                _subViewModel.PropertyChanged -= On_SubViewModel_PropertyChanged;
            }

            if (_target.TargetUpdatedEvent != null)
            {
                MethodInfo eventHandlerInfo = this.GetType().GetMethod("On_Target_Event");

                // A new delegate made from the same instance and method compares equal to the one
                // added, which lets the remove accessor find and remove it.
                Delegate eventHandlerDelegate = Delegate.CreateDelegate(_target.TargetUpdatedEventInfo.EventHandlerType, this, eventHandlerInfo);
                object[] eventRemoveMethodParams = { eventHandlerDelegate };
                _target.TargetUpdatedEventInfo.RemoveMethod.Invoke(_target.Target, eventRemoveMethodParams);
            }
        }
    }
}
