using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

/// The on-screen letter keyboard: one tile ("Letter<c>") per letter, laid out by its GridLayout (LetterColumns a row when
/// it has none). The mode shows the vowels, the consonants or both; used letters are disabled.
public class LetterChooser : Node
{
	public enum Mode
	{
		Combined,
		Consonants,
		Vowels
	}

	/// A letter key; its label ("Label") shows the letter
	public class LetterTile : Button
	{
		public char Character;
		public bool IsVowel;
	}

	private const int LetterColumns = 9;

	public Action<LetterTile> OnChoosedLetter;

	private readonly List<LetterTile> tiles = new List<LetterTile>();
	private Mode mode;

	public Mode ChooserMode
	{
		get { return mode; }
		set
		{
			mode = value;
			foreach (var tile in tiles)
			{
				tile.SetActive(mode == Mode.Combined || (mode == Mode.Vowels) == tile.IsVowel);
			}
			LayoutTiles();
		}
	}

	public void InitLetters(char[] vowels, char[] consonants)
	{
		foreach (var tile in tiles)
		{
			tile.gameObject.SetActive(false);
			Destroy(tile.gameObject);
		}
		tiles.Clear();
		foreach (var letter in vowels.Select(c => new KeyValuePair<char, bool>(c, true)).Concat(consonants.Select(c => new KeyValuePair<char, bool>(c, false))))
		{
			tiles.Add(CreateTile(letter.Key, letter.Value));
		}
		ChooserMode = mode;
	}

	/// Disables the letters already used (given as strings of one letter), enables the others
	public void HighlightTiles(List<string> used)
	{
		foreach (var tile in tiles)
		{
			tile.Enable(!used.Any(letter => letter.EqualsIgnoreCase(tile.Character.ToString())));
		}
	}

	/// A sprite with the letter on its label; the label is there before the tile wakes up and looks for it
	private LetterTile CreateTile(char character, bool isVowel)
	{
		var tileObject = new GameObject("Letter" + character);
		tileObject.transform.parent = transform;
		tileObject.transform.localPosition = Vector3.zero;
		tileObject.transform.localScale = Vector3.one;
		tileObject.AddComponent<tk2dSprite>();
		var label = new GameObject("Label");
		label.transform.parent = tileObject.transform;
		label.transform.localPosition = Vector3.zero;
		label.AddComponent<tk2dTextMesh>().text = character.ToString();
		var tile = tileObject.AddComponent<LetterTile>();
		tile.Character = character;
		tile.IsVowel = isVowel;
		tile.OnTouched = button =>
		{
			if (OnChoosedLetter != null)
			{
				OnChoosedLetter((LetterTile)button);
			}
		};
		return tile;
	}

	private void LayoutTiles()
	{
		var grid = GetComponent<GridLayout>();
		if (grid == null)
		{
			grid = gameObject.AddComponent<GridLayout>();
			grid.Columns = LetterColumns;
		}
		grid.Layout();
	}
}
