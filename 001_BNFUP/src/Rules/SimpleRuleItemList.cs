using System;
using System.Collections.Generic;
using System.ComponentModel;
using BNFUP.Interfaces;

namespace BNFUP.Rules
{
	/// <summary>
	/// This class is a list of unspecific items. It is primarily used as a serialization filter
	/// </summary>
	[Serializable()]
	public class SimpleRuleItemList : List<IRuleItem>
	{
		/// <summary>
		/// Default constructor for the list
		/// </summary>
		public SimpleRuleItemList()
			: base()
		{
		}

		/// <summary>
		/// Overrides the visibility of the Capacity property so it no longer displays in the Visual Studio property grid.
		/// </summary>
		[Browsable(false)]
		new public int Capacity
		{
			get
			{
				return base.Capacity;
			}
			set
			{
				base.Capacity = value;
			}
		}

		/// <summary>
		/// Overrides the visibility of the Count property so it no longer displays in the Visual Studio property grid.
		/// </summary>
		[Browsable(false)]
		new public int Count
		{
			get
			{
				return base.Count;
			}
		}

		/// <summary>
		/// Utility function for parsing an rule syntax and determine if any of the rule items in the collection matches the given id
		/// </summary>
		/// <param name="name">The id string to search for</param>
		/// <returns>The first rule item that matches the given name if any or otherwise a null object</returns>
		public IRuleItem GetByName(string name)
		{
			// Only ItemBase entries are compared by ID, and the first match is returned.
			foreach (IRuleItem item in this)
				if(item is ItemBase)
					if ((item as ItemBase).ID == name)
						return item;
			return null;
		}

		/// <summary>
		/// Tokens are deduplicated by Name, and an existing instance is returned instead of the
		/// argument. Callers must use the return value.
		/// </summary>
		public Token AddNewToken(Token token)
		{
			foreach(var item in this)
				if (item is Token)
					if ((item as Token).Name == token.Name)
						return item as Token;
			Add(token);
			return token;
		}

		/// <summary>
		/// Sets are deduplicated by exact, case-sensitive ChSet equality, and the existing instance
		/// is returned if found.
		/// </summary>
		public CharacterSet AddNewCharacterSet(CharacterSet chset)
		{
			foreach(var item in this)
				if (item is CharacterSet)
					if ((item as CharacterSet).ChSet == chset.ChSet)
						return item as CharacterSet;
			Add(chset);
			return chset;
		}
	}
}
