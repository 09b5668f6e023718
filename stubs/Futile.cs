// Stand-in for Futile (Rain World's 2D sprite engine): loading images as atlas elements, sprites, labels and containers. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Futile
{
    public static FAtlasManager atlasManager = new FAtlasManager();
}

public class FAtlasManager
{
    private readonly HashSet<string> elementNames = new HashSet<string> { "Futile_White" };

    public void LoadImage(string imagePath)
    {
        string path = AssetManager.ResolveFilePath(imagePath + ".png");
        if (!File.Exists(path)) throw new FileNotFoundException("Futile: couldn't load image " + imagePath, path);
        elementNames.Add(imagePath);
    }

    public bool DoesContainElementWithName(string elementName) => elementNames.Contains(elementName);
}

public class FNode
{
    public Color color = Color.white;
    public float alpha = 1f;
    public Vector2 anchor;
    public Vector2 position;

    public void SetAnchor(Vector2 anchor) => this.anchor = anchor;
    public void SetPosition(Vector2 position) => this.position = position;
}

public class FSprite : FNode
{
    public readonly string elementName;

    public FSprite(string elementName, bool quadType = true)
    {
        if (!Futile.atlasManager.DoesContainElementWithName(elementName)) throw new ArgumentException("Futile: no element named " + elementName);
        this.elementName = elementName;
    }
}

public class FLabel : FNode
{
    public string text;

    /// <summary>
    /// fontName is ignored and no font is looked up, so any name works here, whereas Futile's
    /// FLabel takes its font by that name.
    /// </summary>
    public FLabel(string fontName, string text)
    {
        this.text = text;
    }
}

public class FContainer : FNode
{
    public readonly List<FNode> children = new List<FNode>();

    public void AddChild(FNode node) => children.Add(node);
}
