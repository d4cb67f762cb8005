// Stand-in for 2D Toolkit: tk2dSpriteCollectionData and tk2dSpriteDefinition. There is no art: a collection answers
// an id for any name it is asked, adding the name to its table on first use.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
	public string name;
}

public class tk2dSpriteCollectionData : Object
{
	// The collection of every sprite whose view names none.
	internal static readonly tk2dSpriteCollectionData Placeholder = new tk2dSpriteCollectionData { name = "Placeholder" };

	readonly List<tk2dSpriteDefinition> spriteDefinitions = new List<tk2dSpriteDefinition>();

	public int GetSpriteIdByName(string name)
	{
		int id = spriteDefinitions.FindIndex(definition => definition.name == name);
		if (id >= 0)
			return id;
		spriteDefinitions.Add(new tk2dSpriteDefinition { name = name });
		return spriteDefinitions.Count - 1;
	}

	internal tk2dSpriteDefinition GetDefinition(string name) => spriteDefinitions[GetSpriteIdByName(name)];
}
