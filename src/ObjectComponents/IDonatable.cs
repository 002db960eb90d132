/*
 * Pairs an object that returns its donatable definition with the definition itself, which is
 * cloneable and persistable. The definition exposes a type, product version, path and text, lists
 * all defined items, tests objects, runs a custom action, and imports or exports through property
 * streams.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
	public interface IDonatable
	{
		IDonatableDefinition GetDonatableDefinition();
	}

	[Persistable(true)]
	public interface IDonatableDefinition : ICloneable
	{
		DonatableComponent.DonatableType Type
		{
			get;
		}

		ProductVersion ProductVersion
		{
			get;
		}

		string[] Path
		{
			get;
		}

		string Name
		{
			get;
		}

		string Text
		{
			get;
		}

		ICollection<IDonatableDefinition> GetAllDefinedItems();

		bool IsObjectDonatable(IGameObject obj);

		bool CustomAction(IDonatableDefinition previousDefinition);

		bool Import(IPropertyStreamReader reader);

		bool Export(IPropertyStreamWriter writer);
	}
}
