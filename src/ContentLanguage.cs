/*
 * Serializable inspector record of one content language: its icon, ISO code, display name and
 * multiline description.
 */
using System;
using UnityEngine;

[Serializable]
public struct ContentLanguage
{
	public Sprite languageIcon;

	[Space]
	[Tooltip("Two letter ISO language code, e.g. 'ru'")]
	public string languageCode;

	[Tooltip("User visible language name, e.g. 'Russian'")]
	public string languageName;

	[Multiline]
	public string languageDescription;
}
