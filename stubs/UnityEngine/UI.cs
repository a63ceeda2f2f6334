/*
 * Stand-in for the Unity engine: the plain state of the UI components that the scripts set.
 */
namespace UnityEngine.UI;

public class Graphic : Behaviour
{
    public Color color = Color.white;
}

public class Text : Graphic
{
    public string text = "";
}

public class Image : Graphic { }

public class Slider : Behaviour
{
    public float value, minValue, maxValue = 1;
}
