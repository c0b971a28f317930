/*
 * Shows one model's data sheet beside a 3D preview and lets the user load that model. The
 * constructor fills an editable list view and the description label from the model's data sheet,
 * then points the shared static viewer at the preview label; Load then shows the viewer.
 * StartAccutransModule must run before any panel is built, because the constructor uses the viewer
 * directly, and StopAccutransModule frees it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ObjectBrowser.AccutransDll;
using ObjectBrowser.Environment;

namespace ObjectBrowser.UserInterface
{
	public partial class ModelPreviewPanel : UserControl
	{
		private const int _LVmargin = 15;

		private BrowserForm _parent;
		private IModel _model;
		private EditableListView _lv = new EditableListView();

		public static At3dViewer _model3dViewer;

		public ModelPreviewPanel(BrowserForm parent, IModel model)
		{
			InitializeComponent();
			_btnDownload.Text = ArchlineXP.TranslateStringFromEngToNat(_btnDownload.Text, 1);
			_descriptionLbl.Text = ArchlineXP.TranslateStringFromEngToNat(_descriptionLbl.Text, 1);

			_parent = parent;
			_model = model;

			_lv.Location = new Point(_descriptionLbl.Left, _previewHost.Top);
			// Fills the gap above the description heading: with the designer layout it sits at
			// (442, 12), is 377 wide and is 207 - 12 - 15 = 180 tall.
			_lv.Size = new Size(_descriptionText.Width, _descriptionLbl.Top - _previewHost.Top - _LVmargin);

			Controls.Add(_lv);

			ItemDataSheet dataSheet = model.DataSheet;

			dataSheet.FillListView(_lv, _descriptionText);

			// The viewer is static and shared, so each new panel retargets it at its own model and
			// host label.
			_model3dViewer.Model = dataSheet.AccutransModelData;
			_model3dViewer.ParentWindow = _previewHost;
			_model3dViewer.Clear();
		}

		private void ModelPreviewPanel_Load(object sender, EventArgs e)
		{
            if (_model3dViewer != null)
            {
                _model3dViewer.Show();
            }
		}

		private void _btnDownload_Click(object sender, EventArgs e)
		{
			// Disabled first so further clicks are ignored while the model is being loaded.
			_btnDownload.Enabled = false;
			_parent.SaveRecentModel(_model);

			string scale = "0.0";
			try
			{
				// If the list has no such cell, the scale stays "0.0"; in either case the finally
				// block loads the model and closes the hosting form.
				scale = _lv.GetCellText(3, 1);//jelenlegi htm sablonal: SCALE_INDEX=3 illetve a 'value' az 1
			}
			catch (ArgumentOutOfRangeException)
			{
			}
			finally
			{
				_model.LoadToARCHLine(scale);
				ParentForm.Close();
			}
		}

		internal static void StartAccutransModule()
		{
			_model3dViewer = new At3dViewer();
		}

		internal static void StopAccutransModule()
		{
			// The viewer is dropped once its engine is freed, so a panel shown again before the
			// next session starts (its Load checks for null) does not call into the freed engine.
			if (_model3dViewer == null)
				return;
			_model3dViewer.StopEngine();
			_model3dViewer.Dispose();
			_model3dViewer = null;
		}

	}
}
