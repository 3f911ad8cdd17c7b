/*
 * Backs the configuration of a single collection. It exposes that collection's categories, cards
 * and tags as filtered views of the database view model, keeps an index-based selection for each,
 * and relays the database's change notifications for those lists. AssignBindingTag passes
 * BindingTag, BindingTagSource and BindingCard to the database, so they must be set before it is
 * called. StartBinding and StopBinding only set and clear the environment's binding flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace libWPC.ViewModel
{
	public class VMConfigure : Common.VMBase
	{
		private readonly Model.WPCEnv _env;
		
		private VMCollection _configuringCollection;
		/// <summary>
		/// Empty until a tag code is assigned; AssignBindingTag compares it with the selected tag's
		/// code.
		/// </summary>
		private string _bindingTag = string.Empty;
		private VMCard _bindingCard;
		private Data.DbTag.SourceType _bindingTagSource;
		
		public VMCollection ConfiguringCollection
		{ get { return _configuringCollection; } }
		
		public string BindingTag
		{
			get { return _bindingTag; }
			set { _bindingTag = value; RaisePropertyChanged(nameof(BindingTag)); }
		}
		
		public VMCard BindingCard
		{
			get { return _bindingCard; }
			set { _bindingCard = value; RaisePropertyChanged(nameof(BindingCard)); }
		}
		
		public Data.DbTag.SourceType BindingTagSource
		{
			get { return _bindingTagSource; }
			set { _bindingTagSource = value; RaisePropertyChanged(nameof(BindingTagSource)); }
		}
		
		/// <summary>
		/// -1 means no category is selected; any other value indexes the filtered Categories
		/// sequence as it stands when read.
		/// </summary>
		private int _selectedCategoryIndex = -1;
		
		public IEnumerable<VMCategory> Categories
		{ get { return VMMain.Instance.DatabaseVM.Categories.Where(x => x.Collection != null && x.Collection.Equals(ConfiguringCollection)); } }
		
		public int SelectedCategoryIndex
		{
			get { return _selectedCategoryIndex; }
			// Raises both names so that bindings to the index and to the selected object refresh
			// together.
			set { _selectedCategoryIndex = value; RaisePropertyChanged(nameof(SelectedCategoryIndex)); RaisePropertyChanged(nameof(SelectedCategory)); }
		}
		
		public VMCategory SelectedCategory
		{
			get { return _selectedCategoryIndex >= 0 ? Categories.ElementAt(_selectedCategoryIndex) : null; }
			// A category outside this collection gets -1 from IndexOf, which clears the selection.
			set { SelectedCategoryIndex = Categories.ToList().IndexOf(value); }
		}
		
		private int _selectedCardIndex = -1;
		
		public IEnumerable<VMCard> Cards
		{ get { return VMMain.Instance.DatabaseVM.Cards.Where(x => x.Collection != null && x.Collection.Equals(ConfiguringCollection)); } }
		
		public int SelectedCardIndex
		{
			get { return _selectedCardIndex; }
			set { _selectedCardIndex = value; RaisePropertyChanged(nameof(SelectedCardIndex)); RaisePropertyChanged(nameof(SelectedCard)); }
		}
		
		public VMCard SelectedCard
		{
			get { return _selectedCardIndex >= 0 ? Cards.ElementAt(_selectedCardIndex) : null; }
			set { SelectedCardIndex = Cards.ToList().IndexOf(value); }
		}
		
		private int _selectedTagIndex = -1;
		
		public IEnumerable<VMTag> Tags
		{ get { return VMMain.Instance.DatabaseVM.Tags.Where(x => x.Collection != null && x.Collection.Equals(ConfiguringCollection)); } }
		
		public int SelectedTagIndex
		{
			get { return _selectedTagIndex; }
			set { _selectedTagIndex = value; RaisePropertyChanged(nameof(SelectedTagIndex)); RaisePropertyChanged(nameof(SelectedTag)); }
		}
		
		public VMTag SelectedTag
		{
			get { return _selectedTagIndex >= 0 ? Tags.ElementAt(_selectedTagIndex) : null; }
			set { SelectedTagIndex = Tags.ToList().IndexOf(value); }
		}
		
		public VMCard SelectedTagCard
		{
			// Reads the card through the selected tag; the setter assigns the card on that tag
			// itself.
			get { return _selectedTagIndex >= 0 ? SelectedTag.Card : null; }
			set { SelectedTag.Card = value; RaisePropertyChanged(nameof(SelectedTagCard)); }
		}
		
		public VMConfigure(VMCollection configuringCollection)
		{
			_env = Model.WPCEnv.Instance;
			_configuringCollection = configuringCollection;
			// Subscribes to the database view model so that list changes there are raised again
			// under this class's property names, letting bindings to the filtered views refresh.
			VMMain.Instance.DatabaseVM.PropertyChanged += On_DB_PropertyChanged;
		}
		
		private void On_DB_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the three list names are relayed; other database property changes are ignored.
			switch(e.PropertyName)
			{
				case "Categories":
					RaisePropertyChanged(nameof(Categories));
					break;
					
				case "Cards":
					RaisePropertyChanged(nameof(Cards));
					break;
					
				case "Tags":
					RaisePropertyChanged(nameof(Tags));
					break;
			}
		}
		
		/// <summary>
		/// An assignment expression yields the assigned value, so StartBinding always returns true
		/// and StopBinding always returns false.
		/// </summary>
		public bool StartBinding()
		{ return _env.IsBinding = true; }
		
		public bool StopBinding()
		{ return _env.IsBinding = false; }
		
		/// <summary>
		/// newTag false means re-binding the selected tag: if the detected code or the source
		/// differs, the old tag is unbound first so the card does not keep two tags. SelectedTag
		/// and BindingCard must be set.
		/// </summary>
		public bool AssignBindingTag(bool newTag)
		{
			// If the tag (its code and source) has been changed, unbind the last one
			if(!newTag && (SelectedTag.Code != _bindingTag || SelectedTag.Source != BindingTagSource))
			{ VMMain.Instance.DatabaseVM.UnbindTag(SelectedTag); }
			
			// Assign the binding tag to the selected card
			return VMMain.Instance.DatabaseVM.BindTagToCard(_bindingTag, BindingTagSource, BindingCard.Data, !newTag);
		}

		/// <summary>
		/// Passes the currently selected tag to the database and returns its result, so a tag must
		/// be selected first.
		/// </summary>
		public bool UnbindSelectedTag()
		{ return VMMain.Instance.DatabaseVM.UnbindTag(SelectedTag); }
	}
}
