//----------------------------------------------------------------------------
// 	Objective : at3d.dll Handle class.
//----------------------------------------------------------------------------
namespace ObjectBrowser.AccutransDll
{
	using System.Windows.Forms;

	/// <summary>
	/// A viewer module that turns on OpenGL and textures when constructed and reads the assigned
	/// model into itself on Show.
	/// </summary>
	public sealed class At3dViewer : At3dModule
	{
		public At3dViewer() : base()
		{
			ToggleSwitch(FlagSwitch._USE_OPENGL, true);
			ToggleSwitch(FlagSwitch._OGL_USE_TEXTURES, true);
		}
		
		public ModelData Model {
		    set {
		        // A null value is ignored, so the previous model stays in place.
		        if (value != null)
		            _modelData = value;
		    }
		}
		
		public Control ParentWindow
		{
			set { 
			    // Hides the view before reparenting it, then gives it the control's width and
			    // height at the origin and shows it again.
			    if (value != null) {
			        At3d_Hide();
				    At3d_SetParent(value.Handle); 
			        At3d_Size(value.Width, value.Height);
			        At3d_Position(0, 0);
				    At3d_Show();
			    }
			}
		}
		
		public void Show() {
	        // Throws NullReferenceException if no model has ever been assigned.
	        _modelData.ReadTo(this);
		}
		
		protected override void AlignEnvironmentBeforeRead()
		{
			base.AlignEnvironmentBeforeRead();
		}
       
        protected override void AlignEnvironmentAfterRead()
		{
			base.AlignEnvironmentAfterRead();
			// After the base read, objects are merged and vertex normals calculated before the
			// OpenGL scene is rendered.
			At3d_MergeObjects(2);
			At3d_VertNormAllCalculate();
			At3d_RenderOpenGLScene();
		}
		
		// Clear model
		public void Clear() {
		    At3d_Clear();
		}

		private ModelData _modelData;
    }
}
