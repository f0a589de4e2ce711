/*
 * Data asset holding a title, an icon and sections of heading, text, link label and URL; it has no
 * behaviour of its own.
 */
using UnityEngine;
using System;

public class Readme : ScriptableObject
{
    [Serializable]
    public class Section
    {
        public string heading;
        public string text;
        public string linkText;
        public string url;
    }
    public Texture2D icon;
    public string title;
    public Section[] sections;
    public bool loadedLayout;
}
