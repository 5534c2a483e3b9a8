/*
 * Hosts the settings panel that turns a list of raster files, optionally clipped by vector layers,
 * into one .jaldetix tile file through MultRaster2MBTiles. A run can start from the button or from
 * the public CutRasterToJaldetix and CutRasterMul methods. Each run first builds the clip layer
 * into the shared toplayer field, on a new thread when vector input exists. It then creates a
 * fresh converter in pMergeRaster, copies level, tile size, format, save path and toplayer into
 * it, hooks its Report and CreatDown events and calls CreateMulFilesJaldeTix. The button path runs
 * that last step on the UI thread and drives the controls through SetState, while the public paths
 * stay on their own thread and report only through the ReportMess and DownTime events.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using OSGeo.OGR;

namespace Raster2JaldeTix
{
    public partial class UCMultCut : UserControl
    {
        /// <summary>
        /// Converter for the current run; each run replaces it with a new instance, and
        /// OnFormClosing uses it to stop a run in progress.
        /// </summary>
        private MultRaster2MBTiles pMergeRaster = null;//spatial raster object
        /// <summary>
        /// Buffer distance passed to UnionVector when the clip layer is built; each entry point
        /// overwrites it before starting its worker thread.
        /// </summary>
        private double distance = 100;
        /// <summary>
        /// Every entry point sets this to Level before a run.
        /// </summary>
        private EnumSaveType saveType = EnumSaveType.Level;

        /// <summary>
        /// Forwarded from the converter's Report event with its arguments reversed: Report(s, c) is
        /// passed on as ReportMess(c, s).
        /// </summary>
        public event CutReport ReportMess = null;//communicate with the form

        /// <summary>
        /// Raised with the finish time and elapsed seconds when the converter raises CreatDown, and
        /// with the current time and 0 when CreateMulFilesJaldeTix throws.
        /// </summary>
        public event CutDown DownTime = null;//communicate  with the form

        /// <summary>
        /// Receives the first six characters of the first added raster's file name, and only for
        /// names longer than six characters.
        /// </summary>
        public event SetCutFileName SetFileName = null;

        /// <summary>
        /// Layers picked from data sources, which GetVector looks up by their "source/layer" text;
        /// SetLayerInfos and SetParams replace its contents, and btnAddVector_Click appends to it.
        /// </summary>
        private List<LayerInfo> selectMdbLayer = null;

        /// <summary>
        /// Clip layer built from the vector input before a run and handed to the converter as
        /// TopLayer; null means the run has no clip layer. Dispose releases it.
        /// </summary>
        private Layer toplayer = null;

        /// <summary>
        /// Holds the task for CreateLayer, which receives only the geometry list as its thread
        /// start argument.
        /// </summary>
        TaskDescribeEntity taskParamsEntity = null;

        /// <summary>
        /// constructor
        /// </summary>
        public UCMultCut()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Projection that only CreateJaldetix hands to the converter; CutRasterToJaldetix
        /// overwrites it on each call.
        /// </summary>
        public string ProjectionStr { get; set; }

        private void btnOk_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Performs the whole parameter read and the conversion call inside Invoke, so they execute
        /// on the UI thread whether called from btnCutOk_Click or from the UnionLayers worker; when
        /// the caller is already on the UI thread, Invoke runs the delegate directly.
        /// </summary>
        private void UnionCallBack()
        {
            this.Invoke(new MethodInvoker(() =>
            {
                pMergeRaster = new MultRaster2MBTiles();
                List<string> paths = new List<string>();
                int threadNumber = 1;
                try
                {
                    foreach (var item in listBoxFileList.Items)
                    {
                        paths.Add(item.ToString());
                    }

                    // Checked before any field is read, so an empty list shows this message even
                    // when other fields are also invalid.
                    if (paths.Count == 0) throw new Exception("请选择文件");

                    //set the image type
                    ImageFormat format = ImageFormat.Jpeg;
                    //如果选择的是png图片，文件输出的格式也应改为png，否则无法像KokuytsPlugin这样的插件支持
                    if (cboxTileFormat.Text.ToLower() == "png")
                    {
                        format = ImageFormat.Png;
                    }

                    //set param of MultRaster2MBTiles param
                    pMergeRaster.ImgFormat = format;
                    // Convert.ToInt32 throws on non-numeric text such as "7a"; the catch below
                    // turns that into a message box and leaves the running state.
                    pMergeRaster.Level = Convert.ToInt32(txtLevel.Text);
                    pMergeRaster.TiledSize = Convert.ToInt32(txtPicSize.Text);
                    pMergeRaster.MBTilesPath = txtSaveFilePath.Text;
                    pMergeRaster.TopLayer = toplayer;
                    pMergeRaster.SaveType = this.saveType;

                    // The save path is checked only after it has been copied to the converter, but
                    // the converter is not run when this throws.
                    if (String.IsNullOrEmpty(txtSaveFilePath.Text)) throw new Exception("请设置保存位置");

                    threadNumber = Convert.ToInt32(txtThreadNo.Text);
                    // Zero or negative counts fall back to a single thread, so "0" and "-2" both
                    // give 1.
                    threadNumber = threadNumber <= 0 ? 1 : threadNumber;
                }
                catch (Exception ex)
                {
                    SetState(false);
                    MessageBox.Show(ex.Message, "参数设置异常");
                    return;
                }


                // Start time captured here and closed over by the CreatDown handler to compute the
                // elapsed seconds.
                DateTime dt1 = DateTime.Now;
                pMergeRaster.CreatDown += (s, e1) =>
                {
                    DateTime dt2 = DateTime.Now;
                    // The event may arrive after the host has disposed this control, and Invoke on
                    // a disposed control throws, so the update is skipped in that case.
                    if (!this.IsDisposed && !this.Disposing)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {

                            if (DownTime != null) DownTime(dt2, dt2.Subtract(dt1).TotalSeconds);

                            // Ends the running state and shows the elapsed time, so 12.34 seconds
                            // appears as 耗时12.3秒.
                            SetState(false, dt2.Subtract(dt1).TotalSeconds.ToString("0.0"));

                            GC.Collect();
                        }));
                    }

                };

                pMergeRaster.Report += (s, c) =>
                {
                    if (!this.IsDisposed && !this.Disposing)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            // Shows the second argument over the first: Report(10, 3) displays
                            // 3/10, and when both are equal the completion message box appears.
                            lbTips.Text = string.Format("{0}/{1}", c, s);
                            //通讯窗体 进度条
                            if (ReportMess != null)
                            {
                                ReportMess(c, s);
                            }
                            if (c == s)
                            {
                                MessageBox.Show("影像切图完成！", "系统提示：", MessageBoxButtons.OK);
                            }
                        }));
                    }
                };
                try
                {
                    // No envelope is passed here, whereas CreateLayer's path passes the combined
                    // extent of its geometries.
                    pMergeRaster.CreateMulFilesJaldeTix(paths, threadNumber, null);
                    // Reapplies the running state after the call returns; only the CreatDown
                    // handler or the catch below switches it off.
                    SetState(true);
                }
                catch (Exception ex)
                {
                    SetState(false);
                    // Tells the host the run ended, reporting zero elapsed seconds.
                    DownTime?.Invoke(DateTime.Now, 0);
                    MessageBox.Show(ex.Message, "提示");
                }

            }));

        }

        /// <summary>
        /// progressBar1.Visible doubles as the running flag read by IsProcessing and OnFormClosing,
        /// so every state change for a button-started run goes through here. With msg the label
        /// reads 耗时&lt;msg&gt;秒; without it the label is cleared.
        /// </summary>
        private void SetState(bool isRunning, string msg = null)
        {
            groupBox1.Enabled = !isRunning;
            groupBox2.Enabled = !isRunning;
            btnOk.Enabled = !isRunning;
            progressBar1.Visible = isRunning;
            groupBox3.Enabled = !isRunning;

            if (isRunning)
            {
                lbTips.Text = "处理中……";
            }
            else
            {
                if (msg == null)
                {
                    lbTips.Text = "";
                }
                else
                {
                    lbTips.Text = "耗时" + msg + "秒";
                }

            }
        }

        private void txtSaveFilePath_Click(object sender, EventArgs e)
        {
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // FileNames are appended as returned, so a file that is already listed can be
                // added again.
                listBoxFileList.Items.AddRange(openFileDialog1.FileNames);
                if (SetFileName != null)
                {
                    var file = Path.GetFileNameWithoutExtension(openFileDialog1.FileNames[0]);
                    // Only names longer than six characters are reported, cut to six:
                    // "abcdefgh.tif" sends "abcdef", and "abc.tif" sends nothing.
                    if (file.Length > 6)
                        SetFileName(file.Substring(0, 6));
                }
                // After every change to the list, the level and tile size fields are overwritten
                // with the computed best values.
                GetBestLevelSize();
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (listBoxFileList.SelectedItem != null)
            {
                int index = listBoxFileList.SelectedIndex;
                listBoxFileList.Items.Remove(listBoxFileList.SelectedItem);
                // Keeps the selection at the same position when possible, otherwise moves it to
                // the previous entry: deleting index 2 of three items selects index 1, and
                // deleting the only item leaves nothing selected.
                if (listBoxFileList.Items.Count > index)
                {
                    listBoxFileList.SelectedIndex = index;
                }
                else if (index != 0)
                {
                    listBoxFileList.SelectedIndex = index - 1;
                }
                GetBestLevelSize();
            }
        }

        //供KokyutsPlugin项目调用，该方法是可以把Kokuyts项目的MBTiles切图配置传递给JaldeTix切图插件窗口
        public void SetParams(int level, int threadNum, int tileSize, string tileType)
        {
            this.txtLevel.Text = level.ToString();
            this.txtPicSize.Text = tileSize.ToString();
            this.txtThreadNo.Text = threadNum.ToString();
            // Compared case-sensitively: only "png" selects index 0 (PNG) and anything else
            // selects JPEG, matching the combo's item order.
            this.cboxTileFormat.SelectedIndex = tileType == "png" ? 0 : 1;
        }

        /// <summary>
        /// Asks MultRaster2MBTiles for the best level and tile size over all listed rasters and
        /// writes them, with the resolution, into the fields; a 0 for either level or tile size
        /// leaves all three fields unchanged.
        /// </summary>
        private void GetBestLevelSize()
        {
            List<string> paths = new List<string>();
            foreach (var item in listBoxFileList.Items)
            {
                paths.Add(item.ToString());
            }
            if (paths.Count == 0) return;

            int maxLevel;
            int maxTileSize;
            double resolution = MultRaster2MBTiles.GetBestLevelAndSize(paths, out maxLevel, out maxTileSize);
            if (maxLevel != 0 && maxTileSize != 0)
            {
                txtLevel.Text = maxLevel.ToString();
                txtPicSize.Text = maxTileSize.ToString();
                txtResolution.Text = resolution.ToString("0.00");
            }
        }

        private void UCMultCut_Load(object sender, EventArgs e)
        {
            // Selects PNG as the default format.
            this.cboxTileFormat.SelectedIndex = 0;
        }

        private void btnBrowser_Click(object sender, EventArgs e)
        {
            // Seeds the dialog with the current file name so that reopening it keeps the chosen
            // name.
            if (!String.IsNullOrEmpty(txtSaveFilePath.Text))
            {
                var fileName = Path.GetFileName(txtSaveFilePath.Text);
                if (!String.IsNullOrEmpty(fileName))
                    saveFileDialog1.FileName = fileName;
            }
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                txtSaveFilePath.Text = saveFileDialog1.FileName;
            }
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            // Moves the selection one place up by removing it, reinserting it and selecting it
            // again, so the item at index 2 ends at index 1; the first item stays put. List order
            // matters because UnionCallBack passes the paths in list order.
            if (listBoxFileList.SelectedItem != null && listBoxFileList.SelectedIndex != 0)
            {
                var file = listBoxFileList.SelectedItem;
                int index = listBoxFileList.SelectedIndex;
                listBoxFileList.Items.Remove(file);
                listBoxFileList.Items.Insert(index - 1, file);
                listBoxFileList.SelectedItem = file;
            }
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            // Mirror of btnUp_Click: the last item stays put, and any other selected item moves
            // one index down.
            if (listBoxFileList.SelectedItem != null && listBoxFileList.SelectedIndex != listBoxFileList.Items.Count - 1)
            {
                var file = listBoxFileList.SelectedItem;
                int index = listBoxFileList.SelectedIndex;
                listBoxFileList.Items.Remove(file);
                listBoxFileList.Items.Insert(index + 1, file);
                listBoxFileList.SelectedItem = file;
            }
        }

        private void btnGetResolution_Click(object sender, EventArgs e)
        {
            List<string> paths = new List<string>();
            foreach (var item in listBoxFileList.Items)
            {
                paths.Add(item.ToString());
            }
            if (paths.Count == 0) return;
            try
            {
                // Uses the level and tile size currently typed in without changing them;
                // non-numeric text makes Convert.ToInt32 throw out of this handler.
                var resolution = MultRaster2MBTiles.GetResolution(paths, Convert.ToInt32(txtLevel.Text), Convert.ToInt32(txtPicSize.Text));
                txtResolution.Text = resolution.ToString("0.00");
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        public void SetRasterFiles(List<string> files)
        {
            // Replaces the raster list and recomputes the best level and tile size.
            this.listBoxFileList.Items.Clear();
            this.listBoxFileList.Items.AddRange(files.ToArray());
            GetBestLevelSize();
        }

    
        public void SetSaveFilePath(string filepath)
        {
            // Paths not ending exactly in ".jaldetix" are ignored without notice.
            if (!String.IsNullOrEmpty(filepath) && filepath.EndsWith(".jaldetix"))
            {
                this.txtSaveFilePath.Text = filepath;
            }
        }

        public void SetLayerInfos(List<LayerInfo> layerInfos)
        {
            this.listBoxVector.Items.Clear();
            // The vector list shows the LayerInfo objects themselves, and the copy in
            // selectMdbLayer is what GetVector matches those entries against.
            this.listBoxVector.Items.AddRange(layerInfos.ToArray());
            this.selectMdbLayer = new List<LayerInfo>(layerInfos);
        }
        public void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Meant for the host form's FormClosing event: while the progress bar shows, answering
            // No cancels the close, and Yes stops the converter and drops the reference to it.
            if (progressBar1.Visible)
            {
                if (MessageBox.Show("正在切片中,确定退出？", "提示", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    e.Cancel = true;
                }
                else
                {
                    if (pMergeRaster != null)
                    {
                        pMergeRaster.StopCreateMulFilesJaldeTix();
                        pMergeRaster = null;
                    }
                }
            }
        }

        public bool IsProcessing
        {
            get
            {
                // True while progressBar1 is visible, which SetState turns on only for runs
                // started by btnCutOk_Click.
                return this.progressBar1.Visible;
            }
        }

        private void btnAddVector_Click(object sender, EventArgs e)
        {
            if (openFileDialog2.ShowDialog() == DialogResult.OK)
            {
                string[] files = openFileDialog2.FileNames;
                List<string> mdbFiles = new List<string>();
                for (int i = 0; i < files.Length; i++)
                {
                    // The extension is compared case-insensitively: .mdb files go to the layer
                    // picker, and every other file is listed by its path.
                    if (Path.GetExtension(files[i]).ToLower() == ".mdb")
                    {
                        mdbFiles.Add(files[i]);
                        continue;
                    }
                    this.listBoxVector.Items.Add(files[i]);
                }

                if (mdbFiles.Count > 0)
                {
                    FrmSelectLayer frmSelectLayer = new FrmSelectLayer();
                    frmSelectLayer.VectorPaths = mdbFiles;
                    // Owner is null when the parent is not a Form.
                    frmSelectLayer.Owner = this.Parent as Form;

                    // Every pick's layers are kept, so each listed layer can be found by its
                    // "source/layer" text.
                    if (this.selectMdbLayer == null) this.selectMdbLayer = new List<LayerInfo>();
                    if (frmSelectLayer.ShowDialog() == DialogResult.OK)
                    {
                        this.selectMdbLayer.AddRange(frmSelectLayer.SelectVectorNames);
                        foreach (var mdbLayer in frmSelectLayer.SelectVectorNames)
                        {
                            this.listBoxVector.Items.Add(mdbLayer.LayerSourcePath + "/" + mdbLayer.LayerName);
                        }
                    }
                }
            }
        }

        private void btnDelVector_Click(object sender, EventArgs e)
        {
            if (this.listBoxVector.SelectedItem != null)
            {
                int index = this.listBoxVector.SelectedIndex;
                this.listBoxVector.Items.Remove(this.listBoxVector.SelectedItem);
                if (this.listBoxVector.Items.Count > index)
                {
                    // Same selection rule as btnDelete_Click. The removed entry's LayerInfo stays
                    // in selectMdbLayer, but GetVector reads only the entries still listed.
                    this.listBoxVector.SelectedIndex = index;
                }
                else if (index != 0)
                {
                    this.listBoxVector.SelectedIndex = index - 1;
                }
            }
        }

        private void UnionLayers(object obj)
        {
            // Worker-thread body for btnCutOk_Click: builds the clip layer from the listed layers,
            // then UnionCallBack moves the conversion onto the UI thread.
            toplayer = UnionVector.UnionVectorLayers(obj as List<LayerInfo>, distance);
            UnionCallBack();
        }

        private void CreateLayer(object obj)
        {
            // Worker-thread body for CutRasterToJaldetix: builds toplayer from the geometries and
            // distance, then starts the cut limited to their combined extent, all on this worker
            // thread with no catch here.
            List<Geometry> geometrys = obj as List<Geometry>;
            toplayer = UnionVector.CreateLayer(geometrys, distance);
            Geometry geometry = null;
            // All geometries are folded into one to get a single bounding envelope for the cut.
            // CutRasterToJaldetix only starts this with a non-empty list, so geometry is not null
            // at GetEnvelope.
            foreach (var item in geometrys)
            {
                geometry = UnionVector.UnionGeometry(geometry, item);
            }
            OSGeo.OGR.Envelope envelope = new OSGeo.OGR.Envelope();
            geometry.GetEnvelope(envelope);
            // Copies the OGR envelope's MinX/MaxX/MinY/MaxY into the XMin/XMax/YMin/YMax form that
            // CreateJaldetix takes.
            CreateJaldetix(taskParamsEntity, new Envelope() { XMax = envelope.MaxX, XMin = envelope.MinX, YMax = envelope.MaxY, YMin = envelope.MinY });
        }

        private void CreateJaldetix(TaskDescribeEntity paramsEntity, Envelope envelopeCut = null)
        {
            // Reads every setting from paramsEntity and touches no control, so it can run on a
            // worker thread. Errors propagate to the caller, and DownTime is raised first when the
            // conversion call throws.
            pMergeRaster = new MultRaster2MBTiles();
            List<string> paths = new List<string>();
            int threadNumber = 1;
            try
            {
                foreach (var item in paramsEntity.RasterPaths)
                {
                    if (item.Contains(";"))
                    {
                        // An entry holding several paths separated by ';' is split, so
                        // "a.tif;b.tif" adds two paths. Split never returns null or an empty
                        // array, and "a.tif;" also adds an empty entry.
                        string[] vs = item.Split(';');
                        if (vs == null || vs.Length == 0)
                        {
                            continue;
                        }
                        for (int i = 0; i < vs.Length; i++)
                        {
                            paths.Add(vs[i]);
                        }
                        continue;
                    }
                    paths.Add(item);

                }

                if (paths.Count == 0) throw new Exception("请选择文件");

                int maxLevel;
                int maxTileSize;
                // The best level and tile size over all rasters set a lower bound on the requested
                // level below.
                double resolution = MultRaster2MBTiles.GetBestLevelAndSize(paths, out maxLevel, out maxTileSize);

                //set the image type
                ImageFormat format = ImageFormat.Jpeg;
                if (paramsEntity.TileType == "png")
                {
                    format = ImageFormat.Png;
                }

                //set param of MultRaster2MBTiles param
                pMergeRaster.ImgFormat = format;
                // The higher level wins, and the tile size goes with the winning level: asking for
                // 10 when the best is 8 gives 10 with the requested size, while asking for 7 or 8
                // gives 8 with the best size.
                pMergeRaster.Level = paramsEntity.Level > maxLevel ? paramsEntity.Level : maxLevel;
                pMergeRaster.TiledSize = paramsEntity.Level > maxLevel ? paramsEntity.TileSize : maxTileSize;
                pMergeRaster.Projection = ProjectionStr;
                pMergeRaster.MBTilesPath = paramsEntity.TaskPath;
                pMergeRaster.TopLayer = toplayer;
                pMergeRaster.SaveType = EnumSaveType.Level;

                if (String.IsNullOrEmpty(paramsEntity.TaskPath)) throw new Exception("请设置保存位置");

                threadNumber = paramsEntity.ThreadNum;
                threadNumber = threadNumber <= 0 ? 1 : threadNumber;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            DateTime dt1 = DateTime.Now;
            pMergeRaster.CreatDown += (s, e1) =>
            {
                // There is no IsDisposed check or Invoke here because these handlers touch no
                // control; they run on whichever thread raises the events.
                DateTime dt2 = DateTime.Now;
                if (DownTime != null) DownTime(dt2, dt2.Subtract(dt1).TotalSeconds);

                GC.Collect();
            };
            pMergeRaster.Report += (s, c) =>
            {
                //通讯窗体 进度条
                if (ReportMess != null)
                {
                    ReportMess(c, s);
                }
            };
            try
            {
                // Limits the cut to envelopeCut when CreateLayer supplied one; the path without
                // geometries passes null.
                pMergeRaster.CreateMulFilesJaldeTix(paths, threadNumber, envelopeCut);
            }
            catch (Exception ex)
            {
                DownTime?.Invoke(DateTime.Now, 0);
                throw ex;
            }
        }

        /// <summary>
        /// cut raster by vector
        /// </summary>
        public void btnCutOk_Click(object sender, EventArgs e)
        {
            try
            {
                // Wired to btnOk.Click. The running state is entered first, so the controls stay
                // disabled while the clip layer is built on the worker thread.
                this.saveType = EnumSaveType.Level;
                SetState(true);
                List<LayerInfo> layerInfos = GetVector;

                // With no vector layers the cut starts at once on the UI thread, with no clip
                // layer.
                if (layerInfos == null || layerInfos.Count <= 0)
                {
                    toplayer = null;
                    UnionCallBack();
                    return;
                }

                // A failed parse leaves 0, and 0 becomes the default 100: "abc" or "0" gives 100,
                // and "50" gives 50.
                Double.TryParse(txtBuffer.Text, out this.distance);
                this.distance = this.distance == 0 ? 100 : this.distance;
                Thread thread = new Thread(new ParameterizedThreadStart(UnionLayers));
                thread.Start(layerInfos);

            }
            catch (Exception)
            {
                // On failure only the progress bar is hidden before the exception is rethrown.
                progressBar1.Hide();
                throw;
            }
        }

        public void CutRasterToJaldetix(List<Geometry> geometrys, TaskDescribeEntity paramsEntity, string projectionStr = null)
        {
            try
            {
                // Kept in the field because CreateLayer receives only the geometries.
                this.taskParamsEntity = paramsEntity;
                ProjectionStr = projectionStr;
                this.saveType = EnumSaveType.Level;
                // Without geometries the cut runs synchronously on the calling thread, with no
                // clip layer. Otherwise CreateLayer runs on a new thread, and its exceptions do
                // not reach this catch.
                if (geometrys == null || geometrys.Count <= 0)
                {
                    toplayer = null;

                    CreateJaldetix(taskParamsEntity);
                    return;
                }

                // A distance of 0 in the task becomes the default 100.
                this.distance = paramsEntity.Distance == 0 ? 100 : paramsEntity.Distance;
                Thread thread = new Thread(new ParameterizedThreadStart(CreateLayer));
                thread.Start(geometrys);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        private void UnionLayersMul(object obj)
        {
            // Worker-thread body for CutRasterMul; UnionCallBackMul then runs on this same thread
            // without Invoke.
            TaskDescribeEntity taskEntity = obj as TaskDescribeEntity;
            toplayer = UnionVector.UnionVectorLayers(taskEntity.LayerInfos, distance);
            UnionCallBackMul(taskEntity);
        }

        public void CutRasterMul(TaskDescribeEntity taskEntity)
        {
            // Public batch entry that takes every setting from taskEntity, such as one built by
            // TaskParams.
            this.saveType = EnumSaveType.Level;
            // With no layers, the cut runs on the calling thread, with no clip layer.
            if (taskEntity.LayerInfos == null || taskEntity.LayerInfos.Count <= 0)
            {
                toplayer = null;
                UnionCallBackMul(taskEntity);
                return;
            }

            // The distance is taken as given; unlike the other entry points, 0 is not replaced by
            // 100.
            this.distance = taskEntity.Distance;
            Thread thread = new Thread(new ParameterizedThreadStart(UnionLayersMul));
            thread.Start(taskEntity);
        }

        private void UnionCallBackMul(TaskDescribeEntity taskEntity)
        {
            // Unlike CreateJaldetix, uses taskEntity's level and tile size unchanged, sets no
            // projection and passes no envelope.
            pMergeRaster = new MultRaster2MBTiles();
            int threadNumber = 1;
            try
            {
                // A null RasterPaths, which TaskParams produces for an empty raster list, also
                // throws here and ends in the same generic exception.
                if (taskEntity.RasterPaths.Count == 0) throw new Exception("请选择文件");

                //set the image type
                ImageFormat format = ImageFormat.Jpeg;
                // TileType here is the combo index as text, as TaskParams stores it, so "0" means
                // PNG and anything else JPEG. CreateJaldetix instead compares against "png".
                if (taskEntity.TileType == "0")
                {
                    format = ImageFormat.Png;
                }

                //set param of MultRaster2MBTiles param
                pMergeRaster.ImgFormat = format;
                pMergeRaster.Level = taskEntity.Level;
                pMergeRaster.TiledSize = taskEntity.TileSize;
                pMergeRaster.MBTilesPath = taskEntity.TaskPath;
                pMergeRaster.TopLayer = toplayer;
                pMergeRaster.SaveType = this.saveType;

                if (String.IsNullOrEmpty(taskEntity.TaskPath)) throw new Exception("请设置保存位置");

                threadNumber = taskEntity.ThreadNum;
                threadNumber = threadNumber <= 0 ? 1 : threadNumber;
            }
            catch (Exception)
            {
                // Every parameter error, including an empty raster list or a missing save path, is
                // replaced by one generic message, so the original text does not reach the caller.
                throw new Exception("参数设置异常");
            }
            DateTime dt1 = DateTime.Now;
            pMergeRaster.CreatDown += (s, e1) =>
            {
                DateTime dt2 = DateTime.Now;
                if (DownTime != null) DownTime(dt2, dt2.Subtract(dt1).TotalSeconds);
                GC.Collect();
            };
            pMergeRaster.Report += (s, c) =>
            {
                //通讯窗体 进度条
                if (ReportMess != null)
                {
                    ReportMess(c, s);
                }
            };
            try
            {
                // Paths go through as listed, without the ';' splitting done in CreateJaldetix.
                pMergeRaster.CreateMulFilesJaldeTix(taskEntity.RasterPaths, threadNumber, null);
            }
            catch (Exception ex)
            {
                DownTime?.Invoke(DateTime.Now, 0);
                // Rethrows with the same message only, after DownTime has reported zero seconds.
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// 隐藏不需要的控件
        /// </summary>
        public void VisbleControls()
        {
            // Hides the save path row and panel2, which holds the start button, the resolution
            // display and the progress bar. Because progressBar1 sits in panel2, its Visible reads
            // false afterwards, so IsProcessing returns false.
            this.label4.Visible = false;
            this.txtSaveFilePath.Visible = false;
            this.btnBrowser.Visible = false;
            this.panel2.Visible = false;
        }

        private List<string> GetRasters
        {
            get
            {
                // Returns null rather than an empty list when nothing is listed, and TaskParams
                // passes that null on as RasterPaths.
                if (this.listBoxFileList.Items == null || this.listBoxFileList.Items.Count <= 0) return null;
                List<string> files = new List<string>();
                for (int i = 0; i < listBoxFileList.Items.Count; i++)
                {
                    files.Add(listBoxFileList.Items[i].ToString());
                }
                return files;
            }
        }

        private List<LayerInfo> GetVector
        {
            get
            {
                // Every entry gets LayerIndex 0; layers found in selectMdbLayer keep their name,
                // and plain file entries get a null LayerName.
                List<LayerInfo> layerInfos = new List<LayerInfo>();
                foreach (var item in listBoxVector.Items)
                {
                    // Entries that selectMdbLayer holds under their "source/layer" text are
                    // layers of a data source; every other entry is a file path.
                    LayerInfo layer = selectMdbLayer == null ? null : selectMdbLayer.Find(p => p.LayerSourcePath + "/" + p.LayerName == item.ToString());
                    if (layer != null)
                    {
                        layerInfos.Add(new LayerInfo() { LayerSourcePath = layer.LayerSourcePath, LayerIndex = 0, LayerName = layer.LayerName });
                        continue;
                    }
                    layerInfos.Add(new LayerInfo() { LayerSourcePath = item.ToString(), LayerIndex = 0, LayerName = null });
                }
                return layerInfos;
            }
        }

        public TaskDescribeEntity TaskParams
        {
            get
            {
                // Builds a snapshot of the current settings for CutRasterMul or SetParams. An
                // unparsable buffer becomes 0, while non-numeric level, thread or tile size text
                // makes the whole property return null.
                try
                {
                    TaskDescribeEntity taskDescribe = new TaskDescribeEntity();
                    double dis = 0;
                    Double.TryParse(txtBuffer.Text, out dis);
                    taskDescribe.Distance = dis;
                    taskDescribe.LayerInfos = GetVector;
                    taskDescribe.Level = Convert.ToInt32(txtLevel.Text);
                    taskDescribe.RasterPaths = GetRasters;
                    taskDescribe.ThreadNum = Convert.ToInt32(txtThreadNo.Text);
                    taskDescribe.TileSize = Convert.ToInt32(txtPicSize.Text);
                    // The combo index is stored as text: "0" for PNG, "1" for JPEG, "-1" when
                    // nothing is selected.
                    taskDescribe.TileType = cboxTileFormat.SelectedIndex.ToString();
                    return taskDescribe;
                }
                catch
                {
                    return null;
                }
            }
        }

        public void ClearTaskParams()
        {
            // Clears both lists only; the parameter fields and selectMdbLayer keep their values.
            listBoxFileList.Items.Clear();
            listBoxVector.Items.Clear();
        }

        public void SetParams(TaskDescribeEntity taskEntity)
        {
            // Restores a TaskParams snapshot. Vector entries are listed as the LayerInfo objects
            // themselves and registered in selectMdbLayer so that GetVector can resolve them.
            listBoxFileList.Items.Clear();
            listBoxVector.Items.Clear();
            if (selectMdbLayer != null) selectMdbLayer.Clear();
            else selectMdbLayer = new List<LayerInfo>();
            if (taskEntity.LayerInfos != null && taskEntity.LayerInfos.Count > 0)
            {
                listBoxVector.Items.AddRange(taskEntity.LayerInfos.ToArray());
                this.selectMdbLayer.AddRange(taskEntity.LayerInfos);
            }
            if (taskEntity.RasterPaths != null && taskEntity.RasterPaths.Count > 0)
            {
                listBoxFileList.Items.AddRange(taskEntity.RasterPaths.ToArray());
                GetBestLevelSize();
            }

            if (!String.IsNullOrEmpty(taskEntity.TaskPath) && taskEntity.TaskPath.EndsWith(".jaldetix"))
            {
                txtSaveFilePath.Text = taskEntity.TaskPath;
            }

            // These are set after GetBestLevelSize, so the task's level and tile size replace the
            // computed best values, while the resolution label keeps the computed one.
            this.txtLevel.Text = taskEntity.Level.ToString();
            this.txtPicSize.Text = taskEntity.TileSize.ToString();
            this.txtThreadNo.Text = taskEntity.ThreadNum.ToString();
            this.txtBuffer.Text = taskEntity.Distance.ToString();
            // Inverse of TaskParams' TileType: "0" selects PNG and anything else JPEG.
            this.cboxTileFormat.SelectedIndex = taskEntity.TileType == "0" ? 0 : 1;
        }

        //外部接口，释放资源
        public void Dispose()
        {
            // This method hides the inherited Dispose() instead of overriding it. It releases only
            // the converter and the clip layer, not the control or its child controls.
            if (pMergeRaster != null)
            {
                this.pMergeRaster.Dispose();
            }
            if (this.toplayer != null)
            {
                this.toplayer.Dispose();
                this.toplayer = null;
            }
        }
    }
}
