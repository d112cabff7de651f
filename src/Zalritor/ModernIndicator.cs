/*
 * Extends Indicator with two assignable textures: a line and a line step.
 */
using UnityEngine;

namespace Zalritor{
public  class ModernIndicator : Indicator{
    public Texture2D HlineTexture;

    public Texture2D HlineStepTexture;
}
}
