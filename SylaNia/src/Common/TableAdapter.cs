using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Common {
	/// <summary>
	/// Array adapter that fills some views of the layout with some columns
	/// of its rows
	/// </summary>
	public class TableAdapter : ArrayAdapter<DataRowView> {
		/// <summary>
		/// One row-to-view link: a column name, a view id in the item layout, and the name of a
		/// view property or method.
		/// </summary>
		private struct Binding {
			public string SourceColumn;
			public int TargetResource;
			public string TargetProperty;

			public Binding(string sourceColumn, int targetResource, string targetProperty) {
				SourceColumn = sourceColumn;
				TargetResource = targetResource;
				TargetProperty = targetProperty;
			}
		}

		private List<Binding> _bindings = new List<Binding>();

		/// <summary>
		/// Create an empty adapter
		/// </summary>
		/// <param name="context">Android Context</param>
		/// <param name="resource">Items layout resource</param>
		public TableAdapter(Context context, int resource) : base(context, resource, Android.Resource.Id.Text1) { }

		/// <summary>
		/// Create an adapter, binding to one or two text views
		/// </summary>
		/// <param name="context">Android Context</param>
		/// <param name="resource">Items layout resource</param>
		/// <param name="textProperty1">Column of the source row
		/// bound to the first text view</param>
		/// <param name="textProperty2">Column of the source row
		/// bound to the second text view</param>
		public TableAdapter(Context context, int resource, string textProperty1, string textProperty2 = null) : base(context, resource, Android.Resource.Id.Text1) {
			AddBinding(textProperty1, Android.Resource.Id.Text1, "Text");
			if (textProperty2 != null) {
				AddBinding(textProperty2, Android.Resource.Id.Text2, "Text");
			}
		}

		/// <summary>
		/// A null column adds nothing and returns false, so the constructor's optional second
		/// column is dropped when omitted.
		/// </summary>
		public bool AddBinding(string sourceColumn, int targetResource, string targetProperty) {
			if (sourceColumn == null) {
				return false;
			}

			_bindings.Add(new Binding(sourceColumn, targetResource, targetProperty));
			return true;
		}

		private void FillView(View view, int position) {
			foreach (Binding item in _bindings) {
				//Obtain the data of the column
				object data = GetItem(position)[item.SourceColumn];

				//Don't continue if the datasource is null
				if (data == null) {
					// A null column value leaves the view as it was, including any content from a
					// recycled row.
					continue;
				}

				//Find view resource
				View resource = view.FindViewById(item.TargetResource);
				if (resource == null) {
					continue;
				}

				//Get property of the Control with reflection
				PropertyInfo resourceProperty = resource.GetType().GetProperty(item.TargetProperty);
				// If the view has a property with that name, the value is set directly or as its
				// string form. Otherwise the name is taken as a method that receives an Android
				// Uri parsed from the value cast to string, such as SetImageURI on an ImageView; an
				// empty (database null) column gives it null, which clears an image.
				if (resourceProperty != null) {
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
						// A non-string target of a different type gets no conversion here, unlike
						// ClassAdapter.
						continue;
					}
				}
				else {
					MethodInfo resourceMethod = resource.GetType().GetMethod(item.TargetProperty);
					resourceMethod.Invoke(resource, new object[] { (data is DBNull) ? null : Android.Net.Uri.Parse((string)data) });
				}
			}
		}

		/// <summary>
		/// The base adapter writes the row's ToString into Text1 first, and FillView then replaces
		/// it through the bindings.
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
