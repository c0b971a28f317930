/*
 * Sets up an At3dModule for off-screen thumbnail rendering: no parent window, a 200 by 200 size,
 * and the texture-search prompt and OpenGL switches turned off. It also paints in solid mode after
 * each read.
 */
namespace ObjectBrowser.AccutransDll
{
    sealed class At3dThumbnailMaker : At3dModule
    {
        public At3dThumbnailMaker()
            : base()
        {
            At3d_SetParent(System.IntPtr.Zero);
            At3d_Size(200, 200);

            ToggleSwitch(FlagSwitch._TEXTURESEARCH_PROMPT, false);
            ToggleSwitch(FlagSwitch._USE_OPENGL, false);
            ToggleSwitch(FlagSwitch._OGL_ERROR, false);
            ToggleSwitch(FlagSwitch._OGL_USE_TEXTURES, false);
        }

        protected override void AlignEnvironmentBeforeRead()
        {
            base.AlignEnvironmentBeforeRead();

        }

        protected override void AlignEnvironmentAfterRead()
        {
            base.AlignEnvironmentAfterRead();
            // The solid paint comes after the base after-read step, so it works on the environment
            // the base class has just aligned.
            At3d_PaintSolid();
        }

    }
}
