/*
 * Sets a layout element's preferred height to fit an input field's current text, measured with the
 * field's own text settings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public partial class resizeInputField : MonoBehaviour
{
    public InputField inputField;
    public LayoutElement layoutElement;

    public resizeInputField()
    {
    }

    public virtual void Start()
    {
    }

    public virtual void ResizeInput()
    {
        var text = inputField.text;
        var rectSize = inputField.textComponent.rectTransform.rect.size;
        // Using the text component's settings at its current rect size makes the measured height
        // match how the field lays out its text.
        var generationSettings = inputField.textComponent.GetGenerationSettings(rectSize);
        generationSettings.generateOutOfBounds = false;
        layoutElement.preferredHeight = new TextGenerator().GetPreferredHeight(text, generationSettings);
    }

    public virtual void Main()
    {
    }

}
