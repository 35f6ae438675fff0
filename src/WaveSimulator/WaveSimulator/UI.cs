/*
 * Renders an ocean patch in WPF 3D as a sampleSize by sampleSize grid of unit boxes, and lets the
 * user change its shape. The constructor fetches one wave height reading over HTTP into
 * averageHeight, then builds the viewport, camera, light and controls, and shows a flat mesh.
 * Moving the slider rebuilds the mesh with every box at one shared height. The Choppy button
 * starts or stops a timer whose ticks rebuild the mesh with random corner heights centred on
 * averageHeight. Both paths replace mainGeometry.Geometry as a whole, so whichever ran last
 * decides what is shown.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.Windows.Threading;


namespace WaveSimulator
{
    /// <summary>
    /// Actual class for the UI window
    /// </summary>
    public partial class UI : Window
    {
        /// <summary>
        /// Shared by every choppy rebuild, which draws four values per box, so 256 draws per tick
        /// at a sampleSize of 8.
        /// </summary>
        Random rand = new Random();
        /// <summary>
        /// Boxes per side of the grid; the mesh holds 8 vertices and 36 indices per box, so its
        /// size grows with the square of this value.
        /// </summary>
        public int sampleSize;
        /// <summary>
        /// Wave height in tenths of the fetched value; it stays 0 if the fetch fails.
        /// </summary>
        public int averageHeight;

        public DispatcherTimer timer = new DispatcherTimer();
        public bool enabled = false;

        public Viewport3D mainViewport = new Viewport3D();
        public Model3DGroup mainGroup = new Model3DGroup();
        public GeometryModel3D mainGeometry = new GeometryModel3D();
        public ModelVisual3D mainModel = new ModelVisual3D();
        public PerspectiveCamera mainCam = new PerspectiveCamera();
        public DirectionalLight mainLight = new DirectionalLight();

        public Grid grid = new Grid();
        public Canvas canvas = new Canvas();
        public Slider slider = new Slider();
        public Button choppyButton = new Button();

        public float[][] verticesArr = new float[6][];

        /// <summary>
        /// Constructor for UI
        /// </summary>
        public UI()
        {
            InitializeComponent();
            // This must be set before Initialize, because OceanTileFill loops over it to build the
            // first mesh.
            sampleSize = 8;
            // Runs a blocking download before the window is built; on a network failure it shows a
            // message and construction carries on with averageHeight at 0.
            GetWaveData();
            timer.Tick += new EventHandler(timer_Tick);
            // A 250 ms interval gives four choppy rebuilds a second, but only after the button
            // starts the timer.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            Initialize();
        }

        /// <summary>
        /// Initializes UI elements
        /// </summary>
        private void Initialize()
        {
            this.Content = "";
            grid.Name = "WaveSimGrid";
            grid.Height = 512;
            grid.Width = 512;
            grid.VerticalAlignment = VerticalAlignment.Top;

            // The camera sits above and beside the grid and looks down toward the origin corner of
            // the tiles.
            mainCam.Position = new Point3D(10, 4, 3);
            mainCam.LookDirection = new Vector3D(-5, -6, -3);
            mainCam.FieldOfView = 60;
            mainCam.UpDirection = new Vector3D(0, 1, 0);
            mainCam.NearPlaneDistance = 1;
            mainViewport.Camera = mainCam;

            mainLight.Color = Colors.White;
            mainLight.Direction = new Vector3D(-4, -8, -4);

            // The light and the ocean geometry share one Model3DGroup, so both belong to the
            // single visual in the viewport.
            mainGroup.Children.Add(mainLight);

            // Height 0 gives a flat sheet, matching the slider's starting value of 0.
            mainGeometry.Geometry = OceanTileFill(0);
            SolidColorBrush colorBrush = new SolidColorBrush();
            colorBrush.Color = Color.FromRgb(141, 152, 173);
            colorBrush.Color = Colors.Aqua;
            colorBrush.Opacity = 1;
            DiffuseMaterial diffuseMaterial = new DiffuseMaterial(colorBrush);
            mainGeometry.Material = diffuseMaterial;

            RotateTransform3D rotateTransform = new RotateTransform3D();
            AxisAngleRotation3D rotate = new AxisAngleRotation3D();
            // The axis is normalized, so this is a 40 degree turn about the vertical Y axis; the
            // transform stays on mainGeometry while later rebuilds replace only its Geometry.
            rotate.Axis = new Vector3D(0, 3, 0);
            rotate.Angle = 40;
            rotateTransform.Rotation = rotate;
            mainGeometry.Transform = rotateTransform;

            mainGroup.Children.Add(mainGeometry);
            mainModel.Content = mainGroup;
            mainViewport.Children.Add(mainModel);
            grid.Children.Add(mainViewport);

            // The negative bottom margin, together with bottom alignment, pushes the control strip
            // 33 units below the grid's lower edge.
            canvas.Margin = new Thickness(0, 0, 0, -33);
            canvas.VerticalAlignment = VerticalAlignment.Bottom;
            canvas.HorizontalAlignment = HorizontalAlignment.Left;
            canvas.Height = 66;
            canvas.Width = 512;

            slider.Height = 33;
            slider.Width = 225;
            slider.ValueChanged += slider_OnValueChange;
            slider.Opacity = 1;
            // With snapping and a tick every 1, the slider yields whole values 0 to 10, which
            // slider_OnValueChange maps to heights 0.0 to 1.0.
            slider.Minimum = 0;
            slider.Maximum = 10;
            slider.IsSnapToTickEnabled = true;
            slider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.Both;
            slider.TickFrequency = 1;

            choppyButton.Height = 23;
            choppyButton.Width = 75;
            choppyButton.Click += choppyButton_OnClick;
            choppyButton.Margin = new Thickness(0, 32, 100, 0);
            choppyButton.Content = "Choppy";

            canvas.Children.Add(choppyButton);
            canvas.Children.Add(slider);
            grid.Children.Add(canvas);

            this.Content = grid;
        }

        /// <summary>
        /// Initializes the apprearance of the modeled Ocean
        /// </summary>
        private void InitOcean(double height)
        {
            mainGeometry.Geometry = OceanTileFill(height);
        }

        private void ChoppyRender()
        {
            // Choppy mode reads averageHeight from the fetched data and ignores the slider's
            // current value.
            mainGeometry.Geometry = OceanTileChoppyFill(averageHeight);
        }

        /// <summary>
        /// Tiles the Ocean model as a grid of boxes that all share the given height
        /// </summary>
        private MeshGeometry3D OceanTileFill(double height)
        {
            // Each box at column i and row j is a closed cuboid from y 0 to the given height, with
            // one unit of footprint.
            MeshGeometry3D model = new MeshGeometry3D();
            Vector3DCollection normals = new Vector3DCollection();
            Point3DCollection positions = new Point3DCollection();

            model.Positions = positions;
            model.Normals = normals;
            // Counts boxes in creation order, equal to i * sampleSize + j, so box k's eight
            // vertices start at position index 8k.
            int counter = 0;
            for (int i = 0; i < sampleSize; i++)
            {
                for (int j = 0; j < sampleSize; j++)
                {
                    // In the local vertex numbers, adding 1 moves to x+1, adding 2 moves to the
                    // top and adding 4 moves to z+1. Vertices 0, 1, 4 and 5 form the base and 2,
                    // 3, 6 and 7 the top.
                    positions.Add(new Point3D(i, 0, j));//0
                    positions.Add(new Point3D(i + 1, 0, j));//1
                    positions.Add(new Point3D(i, height, j));//2
                    positions.Add(new Point3D(i + 1, height, j));//3
                    positions.Add(new Point3D(i, 0, j + 1));//4
                    positions.Add(new Point3D(i + 1, 0, j + 1));//5
                    positions.Add(new Point3D(i, height, j + 1));//6
                    positions.Add(new Point3D(i + 1, height, j + 1));//7

                    // These 36 indices form 12 triangles, two per face, in this order: the z=j
                    // face, the z=j+1 face, the x=i+1 face, the x=i face, the top and the bottom.
                    // Every index is offset by 8 * counter into the shared position list. At a
                    // sampleSize of 8 this gives 512 positions and 2304 indices.
                    model.TriangleIndices.Add(0 + 8 * counter);
                    model.TriangleIndices.Add(1 + 8 * counter);
                    model.TriangleIndices.Add(3 + 8 * counter);
                    model.TriangleIndices.Add(3 + 8 * counter);
                    model.TriangleIndices.Add(2 + 8 * counter);
                    model.TriangleIndices.Add(0 + 8 * counter);
                    model.TriangleIndices.Add(4 + 8 * counter);
                    model.TriangleIndices.Add(5 + 8 * counter);
                    model.TriangleIndices.Add(7 + 8 * counter);
                    model.TriangleIndices.Add(7 + 8 * counter);
                    model.TriangleIndices.Add(6 + 8 * counter);
                    model.TriangleIndices.Add(4 + 8 * counter);
                    model.TriangleIndices.Add(3 + 8 * counter);
                    model.TriangleIndices.Add(1 + 8 * counter);
                    model.TriangleIndices.Add(5 + 8 * counter);
                    model.TriangleIndices.Add(5 + 8 * counter);
                    model.TriangleIndices.Add(7 + 8 * counter);
                    model.TriangleIndices.Add(3 + 8 * counter);
                    model.TriangleIndices.Add(0 + 8 * counter);
                    model.TriangleIndices.Add(2 + 8 * counter);
                    model.TriangleIndices.Add(6 + 8 * counter);
                    model.TriangleIndices.Add(6 + 8 * counter);
                    model.TriangleIndices.Add(4 + 8 * counter);
                    model.TriangleIndices.Add(0 + 8 * counter);
                    model.TriangleIndices.Add(2 + 8 * counter);
                    model.TriangleIndices.Add(6 + 8 * counter);
                    model.TriangleIndices.Add(7 + 8 * counter);
                    model.TriangleIndices.Add(3 + 8 * counter);
                    model.TriangleIndices.Add(2 + 8 * counter);
                    model.TriangleIndices.Add(7 + 8 * counter);
                    model.TriangleIndices.Add(1 + 8 * counter);
                    model.TriangleIndices.Add(0 + 8 * counter);
                    model.TriangleIndices.Add(4 + 8 * counter);
                    model.TriangleIndices.Add(4 + 8 * counter);
                    model.TriangleIndices.Add(5 + 8 * counter);
                    model.TriangleIndices.Add(1 + 8 * counter);

                    // Must advance once per box, or later boxes would index the first box's
                    // vertices.
                    counter++;
                }
            }
            return model;
        }

        /// <summary>
        /// Tiles the Ocean model with randomized corner heights around the average wave height (passed through a sin function)
        /// </summary>
        /// <param name="waveAvg">Average wave height, in tenths</param>
        private MeshGeometry3D OceanTileChoppyFill(int waveAvg)
        {
            // Uses the same vertex layout and triangle order as OceanTileFill; only the four top
            // corners change, each getting its own random height.
            MeshGeometry3D model = new MeshGeometry3D();
            Vector3DCollection normals = new Vector3DCollection();
            Point3DCollection positions = new Point3DCollection();

            model.Positions = positions;
            model.Normals.Add(new Vector3D(0, 0, -1));
            model.Normals.Add(new Vector3D(0, 0, -1));
            model.Normals.Add(new Vector3D(0, 0, -1));
            model.Normals = normals;
            int counter = 0;
            for (int i = 0; i < sampleSize; i++)
            {
                for (int j = 0; j < sampleSize; j++)
                {
                    // The bounds use integer division and the upper bound is exclusive. For
                    // waveAvg 25 this is Next(13, 37), giving 13 to 36, then 0.13 to 0.36 after
                    // dividing by 100, and a sine of about 0.13 to 0.35. When waveAvg is 0 or 1,
                    // both bounds are equal and that value is returned. A negative waveAvg makes
                    // the lower bound exceed the upper, and Random.Next throws.
                    double randomHeightZeroZero = Math.Sin(Convert.ToDouble(rand.Next(waveAvg - (waveAvg / 2), waveAvg + (waveAvg / 2))) / 100);
                    double randomHeightOneZero = Math.Sin(Convert.ToDouble(rand.Next(waveAvg - (waveAvg / 2), waveAvg + (waveAvg / 2))) / 100);
                    double randomHeightZeroOne = Math.Sin(Convert.ToDouble(rand.Next(waveAvg - (waveAvg / 2), waveAvg + (waveAvg / 2))) / 100);
                    double randomHeightOneOne = Math.Sin(Convert.ToDouble(rand.Next(waveAvg - (waveAvg / 2), waveAvg + (waveAvg / 2))) / 100);
                    // Every box draws its own corners, so neighbouring boxes get unrelated heights
                    // along the edges they share.
                    positions.Add(new Point3D(i, 0, j));//0
                    positions.Add(new Point3D(i + 1, 0, j));//1
                    positions.Add(new Point3D(i, randomHeightZeroZero, j));//2
                    positions.Add(new Point3D(i + 1, randomHeightOneZero, j));//3
                    positions.Add(new Point3D(i, 0, j + 1));//4
                    positions.Add(new Point3D(i + 1, 0, j + 1));//5
                    positions.Add(new Point3D(i, randomHeightZeroOne, j + 1));//6
                    positions.Add(new Point3D(i + 1, randomHeightOneOne, j + 1));//7

                    model.TriangleIndices.Add(0 + 8 * counter);
                    model.TriangleIndices.Add(1 + 8 * counter);
                    model.TriangleIndices.Add(3 + 8 * counter);
                    model.TriangleIndices.Add(3 + 8 * counter);
                    model.TriangleIndices.Add(2 + 8 * counter);
                    model.TriangleIndices.Add(0 + 8 * counter);
                    model.TriangleIndices.Add(4 + 8 * counter);
                    model.TriangleIndices.Add(5 + 8 * counter);
                    model.TriangleIndices.Add(7 + 8 * counter);
                    model.TriangleIndices.Add(7 + 8 * counter);
                    model.TriangleIndices.Add(6 + 8 * counter);
                    model.TriangleIndices.Add(4 + 8 * counter);
                    model.TriangleIndices.Add(3 + 8 * counter);
                    model.TriangleIndices.Add(1 + 8 * counter);
                    model.TriangleIndices.Add(5 + 8 * counter);
                    model.TriangleIndices.Add(5 + 8 * counter);
                    model.TriangleIndices.Add(7 + 8 * counter);
                    model.TriangleIndices.Add(3 + 8 * counter);
                    model.TriangleIndices.Add(0 + 8 * counter);
                    model.TriangleIndices.Add(2 + 8 * counter);
                    model.TriangleIndices.Add(6 + 8 * counter);
                    model.TriangleIndices.Add(6 + 8 * counter);
                    model.TriangleIndices.Add(4 + 8 * counter);
                    model.TriangleIndices.Add(0 + 8 * counter);
                    model.TriangleIndices.Add(2 + 8 * counter);
                    model.TriangleIndices.Add(6 + 8 * counter);
                    model.TriangleIndices.Add(7 + 8 * counter);
                    model.TriangleIndices.Add(3 + 8 * counter);
                    model.TriangleIndices.Add(2 + 8 * counter);
                    model.TriangleIndices.Add(7 + 8 * counter);
                    model.TriangleIndices.Add(1 + 8 * counter);
                    model.TriangleIndices.Add(0 + 8 * counter);
                    model.TriangleIndices.Add(4 + 8 * counter);
                    model.TriangleIndices.Add(4 + 8 * counter);
                    model.TriangleIndices.Add(5 + 8 * counter);
                    model.TriangleIndices.Add(1 + 8 * counter);

                    counter++;
                }
            }
            return model;
        }

        /// <summary>
        /// Retrives the data from the website online and parses it into only the wave height
        /// </summary>
        public void GetWaveData()
        {
            WebClient client = new WebClient();
            string response;
            try
            {
                // The base address comes from application settings, and the fixed query asks for
                // plain-text wave height readings over a set time window.
                response = client.DownloadString(ConfigurationManager.AppSettings["CormpDataService"] + "data.php?format=text&platform=ilm2wave&time=2017-03-23T00%3A00%3A00-04%3A00%2F2017-03-30T23%3A59%3A59-04%3A00&parameter=Wave%20height&standard=false&pretty=true");
            }
            catch (Exception ex)
            {
                // Only the download is guarded; a failure leaves averageHeight unchanged.
                MessageBox.Show("Could not fetch the wave data: " + ex.Message);
                return;
            }
            // Collapsing runs of whitespace to single spaces makes the tokens line up. If the text
            // ends in whitespace, the final token is empty, so the second-to-last token is the
            // last word of the response.
            response = Regex.Replace(response, @"\s+", " ");
            string[] tokens = response.Split(' ');
            string heightText = tokens[tokens.Length - 2];
            // Uses the invariant culture, so a decimal point always parses the same way. A
            // non-numeric token throws here, and nothing in this method catches it.
            double val = double.Parse(heightText, CultureInfo.InvariantCulture);
            // Converts the reading to tenths, for example 1.37 becomes 13.7 and rounds to 14, the
            // unit OceanTileChoppyFill expects.
            averageHeight = (int)Math.Round(val * 10);
        }

        /// <summary>
        /// Redefine Ocean height for choppy and non-choppy models
        /// </summary>
        private void slider_OnValueChange(System.Object sender, EventArgs e)
        {
            // Maps slider steps 0 to 10 onto box heights 0.0 to 1.0, for example 7 becomes 0.7.
            // While the timer runs, the next tick replaces this mesh.
            InitOcean(slider.Value/10);
        }

        /// <summary>
        /// Toggle choppy wave simulation
        /// </summary>
        private void choppyButton_OnClick(System.Object sender, EventArgs e)
        {
            // Stopping the timer leaves the last choppy mesh on screen until the slider is moved
            // again.
            if (timer.IsEnabled)
                timer.Stop();
            else
                timer.Start();
        }

        private void timer_Tick(System.Object sender, EventArgs e)
        {
            // Each tick builds a completely new random mesh instead of moving the previous one, so
            // the surface jumps between frames rather than flowing.
            ChoppyRender();
        }
    }
}
