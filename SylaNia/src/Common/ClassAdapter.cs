using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Common {
	/// <summary>
	/// Array adapter that fills some views of the layout with some properties
	/// of its content
	/// </summary>
	/// <typeparam name="T">Content type</typeparam>
	public class ClassAdapter<T> : ArrayAdapter<T> {
		/// <summary>
		/// One item-to-view link: a dotted property path on the item, a view id in the item layout,
		/// and the name of a property on that view.
		/// </summary>
		private struct Binding {
			public string SourcePath;
			public int TargetResource;
			public string TargetProperty;

			public Binding(string sourcePath, int targetResource, string targetProperty) {
				SourcePath = sourcePath;
				TargetResource = targetResource;
				TargetProperty = targetProperty;
			}
		}

		/// <summary>
		/// Bindings are applied in insertion order for every row, so a later binding to the same
		/// view property overwrites an earlier one.
		/// </summary>
		private List<Binding> _bindings = new List<Binding>();

		/// <summary>
		/// Create an empty adapter
		/// </summary>
		/// <param name="context">Android Context</param>
		/// <param name="resource">Items layout resource</param>
		public ClassAdapter(Context context, int resource) : base(context, resource, Android.Resource.Id.Text1) { }

		/// <summary>
		/// Create an adapter, binding to one or two text views
		/// </summary>
		/// <param name="context">Android Context</param>
		/// <param name="resource">Items layout resource</param>
		/// <param name="textProperty1">Property of the source object
		/// bound to the first text view</param>
		/// <param name="textProperty2">Property of the source object
		/// bound to the second text view</param>
		public ClassAdapter(Context context, int resource, string textProperty1, string textProperty2 = null) : base(context, resource, Android.Resource.Id.Text1) {
			// Uses the standard Text1/Text2 ids, so the item layout needs views with those ids for
			// anything to show.
			AddBinding(textProperty1, Android.Resource.Id.Text1, "Text");
			if (textProperty2 != null) {
				AddBinding(textProperty2, Android.Resource.Id.Text2, "Text");
			}
		}

		public void AddBinding(string sourcePath, int targetResource, string targetProperty) {
			_bindings.Add(new Binding(sourcePath, targetResource, targetProperty));
		}

		/// <summary>
		/// A binding is skipped when the item, the resolved value, the view or the view property is
		/// null. A recycled view then keeps whatever it showed before.
		/// </summary>
		private void FillView(View view, int position) {
			foreach (Binding item in _bindings) {
				//Split data path
				string[] path = item.SourcePath.Split(new char[] { '.' });

				//Get data of this object
				object data = GetItem(position);

				//Don't continue if the datasource is null
				if (data == null) {
					continue;
				}

				//Iterate to obtain the real value of this property
				foreach (string subpath in path) {
					// Walks the path one property at a time. For "Owner.Name" this reads
					// item.Owner, then Name on that result.
					PropertyInfo property = data.GetType().GetProperty(subpath);
					data = property.GetValue(data);
					if (data == null) {
						// A null partway along stops the walk, and the null check below then skips
						// this binding.
						break;
					}
				}

				//Don't continue if the datasource is null
				if (data == null) {
					continue;
				}

				//Find view resource
				View resource = view.FindViewById(item.TargetResource);
				if (resource == null) {
					continue;
				}

				//Get property of the Control with reflection
				PropertyInfo resourceProperty = resource.GetType().GetProperty(item.TargetProperty);
				if (resourceProperty == null) {
					continue;
				}

				// An exact type match is tried first, then a string target via ToString, then a
				// TypeConverter. If none applies, the view property is left unchanged.
				if (resourceProperty.PropertyType == data.GetType()) {
					//If source and target is of the same class, 
					//set the target directly to the source value
					resourceProperty.SetValue(resource, data);
				}
				else if (resourceProperty.PropertyType == typeof(String)) {
					//Set just a string of the value
					resourceProperty.SetValue(resource, data.ToString());
				}
				else {
					//Use type convertion if available
					TypeConverter convert = TypeDescriptor.GetConverter(resourceProperty.PropertyType);
					if (convert.CanConvertFrom(data.GetType())) {
						object value = convert.ConvertFrom(data);
						resourceProperty.SetValue(resource, value);
					}
				}
			}
		}

		/// <summary>
		/// The base adapter first writes the item's ToString into Text1, and FillView then
		/// overwrites it according to the bindings.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent) {
			View view = base.GetView(position, convertView, parent);
			FillView(view, position);
			return view;
		}

		public override View GetDropDownView(int position, View convertView, ViewGroup parent) {
			View view = base.GetDropDownView(position, convertView, parent);
			FillView(view, position);
			return view;
		}
	}
}
