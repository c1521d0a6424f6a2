using System;
using System.IO;

using Microsoft.DirectX.Direct3D;

using PizzaCommander.Helpers;
using PizzaCommander.GraphicsScreen;

namespace PizzaCommander.Graphics
{
    /// <summary>
    /// Texture loaded from the Textures folder beside the program
    /// </summary>
    public class Texture
    {
        #region Variables

            /// <summary>
            /// Filename as given
            /// </summary>
            private string filename;

            /// <summary>
            /// Loaded texture, null if it could not be loaded
            /// </summary>
            private Microsoft.DirectX.Direct3D.Texture d3dTexture;

        #endregion

        #region Properties

            /// <summary>
            /// Filename as given
            /// </summary>
            public string Filename
            {
                get { return filename; }
            }

            /// <summary>
            /// Loaded texture, null if it could not be loaded
            /// </summary>
            public Microsoft.DirectX.Direct3D.Texture D3DTexture
            {
                get { return d3dTexture; }
            }

        #endregion

        #region Constructor

            /// <summary>
            /// Load texture; a missing file is logged and the texture keeps its name
            /// </summary>
            public Texture(string setFilename)
            {
                filename = setFilename;
                try
                {
                    d3dTexture = TextureLoader.FromFile(GraphicForm.DirectXDevice, Path.Combine(
                        Directories.ProgramDirectory, "Textures", StringHelper.ExtractFilename(filename, false)));
                }
                catch (Exception ex)
                {
                    Log.Write("Failed to load texture " + filename + ": " + ex.Message);
                }
            }

        #endregion
    }
}
