using Microsoft.DirectX.Direct3D;

using PizzaCommander.Helpers;
using PizzaCommander.GraphicsScreen;

namespace PizzaCommander.Graphics
{
    /// <summary>
    /// Material of a model subset: its colours and its diffuse texture
    /// </summary>
    public class Material
    {
        #region Variables

            /// <summary>
            /// Colours of this material
            /// </summary>
            private Microsoft.DirectX.Direct3D.Material d3dMaterial;

            /// <summary>
            /// Diffuse texture, null if the material has none
            /// </summary>
            public Texture diffuseTexture;

        #endregion

        #region Constructors

            /// <summary>
            /// Create material from a material of a model file
            /// </summary>
            public Material(ExtendedMaterial setMaterial)
                : this(new EffectInstance(), setMaterial)
            {
            }

            /// <summary>
            /// Create material from a material of a model file and its effect instance, whose
            /// diffuseTexture parameter overrides the texture of the material
            /// </summary>
            public Material(EffectInstance setEffectInstance, ExtendedMaterial setMaterial)
            {
                d3dMaterial = setMaterial.Material3D;
                string textureName = setMaterial.TextureFilename;
                foreach (EffectDefault defaultParameter in setEffectInstance.GetDefaults())
                {
                    if (StringHelper.Compare(defaultParameter.ParameterName, "diffuseTexture") &&
                        defaultParameter.Data is string)
                        textureName = (string)defaultParameter.Data;
                }
                if (!string.IsNullOrEmpty(textureName))
                    diffuseTexture = new Texture(textureName);
            }

        #endregion

        #region Methods

            /// <summary>
            /// Sets the colours and the diffuse texture on the device for rendering without shader
            /// </summary>
            public void SelectWithoutShader()
            {
                GraphicForm.DirectXDevice.Material = d3dMaterial;
                GraphicForm.DirectXDevice.SetTexture(0, diffuseTexture != null ? diffuseTexture.D3DTexture : null);
            }

        #endregion
    }
}
