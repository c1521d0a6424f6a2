using System.IO;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using PizzaCommander.Helpers;
using PizzaCommander.GraphicsScreen;

namespace PizzaCommander.Shaders
{
    /// <summary>
    /// Standard model effect, loaded from Shaders/ParallaxMapping.fx beside the program
    /// </summary>
    public class ParallaxShader
    {
        #region Variables

            /// <summary>
            /// The loaded effect
            /// </summary>
            private Effect effect;

        #endregion

        #region Properties

            /// <summary>
            /// The loaded effect
            /// </summary>
            public Effect D3DEffect
            {
                get { return effect; }
            }

            /// <summary>
            /// World matrix of the effect
            /// </summary>
            public Matrix WorldMatrix
            {
                get { return effect.GetValueMatrix("world"); }
                set { effect.SetValue("world", value); }
            }

        #endregion

        #region Constructor

            /// <summary>
            /// Load the effect
            /// </summary>
            public ParallaxShader()
            {
                effect = Effect.FromFile(GraphicForm.DirectXDevice,
                    Path.Combine(Directories.ProgramDirectory, "Shaders", "ParallaxMapping.fx"), null, ShaderFlags.None, null);
            }

        #endregion
    }
}
