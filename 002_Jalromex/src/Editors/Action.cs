/*
 * Interface for an editor operation that can be applied, undone and redone.
 */
using System;
using Jalromex.World;


namespace Jalromex.Editors
{
	internal interface Action
	{
		string GetName();
		void Do();
		void Undo();
		void Redo();
	}
}
