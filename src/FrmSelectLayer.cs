/*
 * A dialog that, when it loads, opens each path in VectorPaths with OGR and adds one checkable
 * LayerInfo per layer, holding the path, the layer name and the index within that source. Clicking
 * OK copies the checked items into SelectVectorNames and closes the dialog with DialogResult.OK.
 * After Cancel, SelectVectorNames keeps its previous value, which is null on a new dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using OSGeo.OGR;

namespace Raster2JaldeTix
{
    /// <summary>
    /// 列出数据源中的图层，供勾选
    /// </summary>
    public partial class FrmSelectLayer : Form
    {
        /// <summary>
        /// constructor
        /// </summary>
        public FrmSelectLayer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 要列出图层的数据源路径
        /// </summary>
        public List<string> VectorPaths { get; set; }

        /// <summary>
        /// 勾选的图层
        /// </summary>
        public List<LayerInfo> SelectVectorNames { get; private set; }

        private void FrmSelectLayer_Load(object sender, EventArgs e)
        {
            UnionVector.RegisterAllGdal();
            // VectorPaths must be set before the dialog is shown, because a null list throws here.
            foreach (string path in VectorPaths)
            {
                // A source that GDAL cannot open lists no layers.
                DataSource dataSource = Ogr.Open(path, 0);
                if (dataSource == null) continue;
                for (int i = 0; i < dataSource.GetLayerCount(); i++)
                {
                    string name = dataSource.GetLayerByIndex(i).GetName();
                    this.checkedListBoxLayer.Items.Add(new LayerInfo() { LayerSourcePath = path, LayerName = name, LayerIndex = i });
                }
                // The source is closed once it has been listed, so a caller must reopen
                // LayerSourcePath and use LayerIndex to reach the layer.
                dataSource.Dispose();
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.SelectVectorNames = new List<LayerInfo>();
            // CheckedItems follows list order, so the selection comes out in path order and then
            // in layer order.
            foreach (LayerInfo item in this.checkedListBoxLayer.CheckedItems)
            {
                this.SelectVectorNames.Add(item);
            }
            this.DialogResult = DialogResult.OK;
        }
    }
}
