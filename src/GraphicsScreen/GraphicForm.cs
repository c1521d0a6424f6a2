using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace PizzaCommander.GraphicsScreen
{
    /// <summary>
    /// Main window of the game, owner of the Direct3D device
    /// </summary>
    public class GraphicForm : Form
    {
        #region Variables

            /// <summary>
            /// Device of the main window
            /// </summary>
            private static Device directXDevice;

        #endregion

        #region Properties

            /// <summary>
            /// Device of the main window
            /// </summary>
            public static Device DirectXDevice
            {
                get { return directXDevice; }
            }

            /// <summary>
            /// Sets the world transform of the device
            /// </summary>
            public static Matrix WorldMatrix
            {
                set { directXDevice.Transform.World = value; }
            }

        #endregion

        #region Constructor

            /// <summary>
            /// Create the main window and its device
            /// </summary>
            public GraphicForm()
            {
                PresentParameters presentParams = new PresentParameters();
                presentParams.Windowed = true;
                presentParams.SwapEffect = SwapEffect.Discard;
                directXDevice = new Device(0, DeviceType.Hardware, this, CreateFlags.SoftwareVertexProcessing, presentParams);
            }

        #endregion
    }
}
