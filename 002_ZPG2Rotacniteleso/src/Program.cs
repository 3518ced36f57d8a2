using System;
using System.IO;

using OpenGLRenderer;
using OpenGLRenderer.Geometry;
using OpenGL4NET;

using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace ZPG_2_Rotacni_teleso
{
    class Program
    {       
        static int NOPOC = 20;          // number of point on circle - pocet bodu na kruznici
        static int NOP;                 // number of loaded points - pocet nactenych bodu
        static int NOAP;                // number of all points - pocet vsech bodu
        static int NOT;                 // number of triangles - pocet trojuhelniku
        static int NOTIR;               // number of triangles in row - pocet trojuhelniku v radku

        static float[,] loadPoints;     // loaded points - nactene body
        static float[,] points;         // rotate body - body rotacniho telesa
        static int[,,] triangles;       // triangles - trojuhelniky
        static float[,] vectors;        // normal vectors of triangles - normalove vektory trojuhelniku
        static float[,] vectorsPoint;   // normal vectors of points - normalove vektory bodu      

        static void Main(string[] args)
        {                       
            OpenGLRenderer.Renderer renderer = new OpenGLRenderer.Renderer();

            #region reading file
            // Without an argument, or when the file can not be read, nothing is loaded, NOT stays
            // 0 and the render loop draws no triangles.
            if (args.Length == 0)
            {
                MessageBox.Show("No input arguments.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (LoadPoints(args[0]))               // load file
            {
                // NOAP must be set before PointPlace and GetVector use it. Example: 5 loaded
                // points give 5 * 20 = 100 points and 2 * 20 * 4 = 160 triangles.
                NOAP = NOP * NOPOC;                     // number of all points - pocet bodu na vsech kruznicich
                NOT = 2 * NOPOC * (NOP - 1);            // number of triangles - pocet vsech trojuhelniku
                NOTIR = 2 * NOPOC;                      // number of triangles in row - pocet trojuhelniku v radku
                                
                PointPlace(NOPOC);                  // place points to circles
                // Second dimension: index 0 holds the three neighbour triangles, index 1 the three
                // vertex indices.
                triangles = new int[NOT, 2, 3];     // array of indexes to points defining triangles 
                CreateTriangles();                  // triangulation
                // Triangle normals must exist before point normals are summed from them.
                GetNormalVectors();                 // get triangle normal vectors
                GetNormalVectorsPoints();           // get normal vectors of points
                SetTrianglesNeighbour();            // set neighbours of each triangle (with z normal vector)
                // Runs after SetTrianglesNeighbour so the neighbour columns are filled when
                // written.
                SaveOutput(args[0]);                // save it to file
            }             
            #endregion

            #region OpenGl
                        
            var projMatrix = OpenGL4NET.Matrix.Perspective(50, (float)renderer.Resolution.Width / renderer.Resolution.Height, 0.1f, 100.0f);
            renderer.SetProjectionMatrix(ref projMatrix);

            var modelMatrix = new OpenGL4NET.Matrix();
            modelMatrix.SetIdentity();
            modelMatrix.Translate(0f, -0.5f, -3f);
            
            Matrix rotz, roty;

            float translationY = 0.01f;             // additional rotation step around the y axis
            float rotationSpeed = 0.02f;            // rotation speed of the body
            
            rotz = RotaceZ(-30);           // rotate around the z axis
            modelMatrix.Mult(ref rotz);

            roty = RotaceY(rotationSpeed);           // rotate around the y axis
            modelMatrix.Mult(ref roty);

            int index = 0;                      // index of the 10 ms counter
            float radians = rotationSpeed;      // the sum of radians in each moment

            while (renderer.IsAlive)
            {
                // Masking clears the sign bit, so the value stays non-negative after TickCount
                // wraps.
                int milisec = Environment.TickCount & Int32.MaxValue;
                // The value changes whenever a new 10 ms bucket starts, so the rotation advances
                // at most once per bucket.
                if (index != (milisec / 10) % 10)   // to refresh every 10 ms
                {
                    index = (milisec / 10) % 10;
                
                    #region rotation and translation of the ball surface
                
                        // Undoes the current y and z rotations, then reapplies them with the next
                        // angle, so the tilt stays at -30 degrees while the spin angle grows.
                        roty = RotaceY(-radians);           // rotation around the y axis back
                        modelMatrix.Mult(ref roty);
                        rotz = RotaceZ(30);                 // rotation around the z axis back
                        modelMatrix.Mult(ref rotz);
                        radians += rotationSpeed;           // addition radians and update 360 stupnu => 360 = 2 Pi, radians = 2 Pi    
                        // The float sum never hits 2π exactly, so it starts again once it passes it.
                        if (radians >= 2 * Math.PI) radians = rotationSpeed;

                        roty = RotaceY(-translationY);      // rotate around the -y axis
                        modelMatrix.Mult(ref roty);
                        rotz = RotaceZ(-30);                // rotation around the z axis as before                  
                        modelMatrix.Mult(ref rotz);
                        roty = RotaceY(radians);            // rotation around the y axis as before
                        modelMatrix.Mult(ref roty);

                    #endregion
                }
                renderer.SetModelViewMatrix(ref modelMatrix);

                int ti1, ti2, ti3;  
                for (int i = 0; i < NOT; i++)               // store triangles with appropriate normal information   
                {
                    ti1 = triangles[i, 1, 0];
                    ti2 = triangles[i, 1, 1];
                    ti3 = triangles[i, 1, 2];
                    renderer.AddTriangle(
                        new OpenGLRenderer.Geometry.Point(
                            new Float3(points[ti1, 0], points[ti1, 1], points[ti1, 2]),
                            new Float3(vectorsPoint[ti1, 0], vectorsPoint[ti1, 1], vectorsPoint[ti1, 2]), null),
                        new OpenGLRenderer.Geometry.Point(
                            new Float3(points[ti2, 0], points[ti2, 1], points[ti2, 2]),
                            new Float3(vectorsPoint[ti2, 0], vectorsPoint[ti2, 1], vectorsPoint[ti2, 2]), null),
                        new OpenGLRenderer.Geometry.Point(
                            new Float3(points[ti3, 0], points[ti3, 1], points[ti3, 2]),
                            new Float3(vectorsPoint[ti3, 0], vectorsPoint[ti3, 1], vectorsPoint[ti3, 2]), null));
                }
                renderer.Render();
            }
            #endregion
        }

        /// <summary>
        /// Load points to an array
        /// </summary>
        /// <param name="inputFile"></param>
        /// <returns>false when the file can not be read or holds no points</returns>
        public static bool LoadPoints(string inputFile)
        {
            StreamReader file = null;
            try
            {
                string text;
                file = new StreamReader(inputFile);

                text = file.ReadLine();     // read first line
                // All data is read from the first line: word 2 is the point count, then x and y
                // pairs follow from word 3 on.
                string[] words = Regex.Split(text, " ");        // cut by space
                NOP = Int32.Parse(words[2]);      // number of loaded points
                loadPoints = new float[NOP, 2];    // x, y

                Console.WriteLine("---NACTENE BODY (" + NOP + ")---");
                int index = 0;
                for (int i = 0; i < NOP; i++)   // point by point in the file
                {                    
                    // Point i uses words 3 + 2i and 4 + 2i; float.Parse follows the current
                    // culture's decimal separator.
                    loadPoints[i, 0] = float.Parse(words[index + 3]);     // x
                    loadPoints[i, 1] = float.Parse(words[index + 4]);     // y
                    Console.WriteLine(i + "[" + loadPoints[i, 0] + "; " + loadPoints[i, 1] + "]");
                    index += 2;
                }
                return NOP > 0;
            }
            catch (Exception e)
            {
                // After a failure Main skips the geometry steps and the output file.
                MessageBox.Show("Exception (" + e.Source + "): " + e.Message + "\n" + e.ToString(), "Can not read input file", MessageBoxButtons.OK, MessageBoxIcon.Error);                
                return false;
            }
            finally
            {
                if (file != null) file.Close();
            }
        }
        
        /// <summary>
        /// Calculation of the position of each point around the circle
        /// </summary>
        public static void PointPlace(int N)
        {
            // Angular step between neighbouring points on one circle; with N = 20 it is 2π/20 ≈
            // 0.314 rad (18°).
            double d = 2 * Math.PI / N;         // distribuation angle
            points = new float[NOAP, 3];        // array with XYZ

            double r;
            int index = 0;                       // current index
            // Points are stored row by row: all N points of circle j come before circle j+1, so
            // point i of circle j sits at index j * N + i, which the triangulation relies on.
            for (int j = 0; j < NOP; j++)   // 0 - (nloadPoints - 1)
            {
                r = loadPoints[j, 0];       // radius of j-th circle
                for (int i = 0; i < N; i++)  // 0 - (N - 1)
                {                                        
                    double s = i * d;                                
                    // Angle 0 lands on the +z axis, since x uses sine and z uses cosine.
                    points[index, 0] = (float)(r * Math.Sin(s));        // x
                    points[index, 1] = loadPoints[j, 1];                // y   height    
                    points[index, 2] = (float)(r * Math.Cos(s));        // z
                    index++;
                }
            }
        }

        /// <summary>
        /// CreateTriangles - create and store triangles into an array
        /// </summary>
        public static void CreateTriangles()
        {
            int index1 = 0;
            int index2 = 0;
            int number = 0;

            // Each pass handles one quad between point index1 on one circle and the matching point
            // on the next circle, emitting two triangles.
            while (index2 < NOT)     //go from 0 to NOT-1
            {                    
                // While not at the last point of a circle, the quad uses index1 + 1 as its
                // right-hand neighbour on the same circle.
                if (number < NOPOC - 1) {       // standard situation
                    #region standard situation

                        triangles[index2, 1, 0] = index1;
                        triangles[index2, 1, 1] = index1 + 1;
                        triangles[index2, 1, 2] = index1 + NOPOC;
                        index2++;

                        triangles[index2, 1, 0] = index1 + NOPOC;
                        triangles[index2, 1, 1] = index1 + 1;
                        triangles[index2, 1, 2] = index1 + NOPOC + 1;
                        index2++;                                           
                    #endregion 
                }
                else {      //numb == NOPOC-1     // special case --- last triangles in a line
                    #region special case

                        // The last quad of a circle wraps back to that circle's first point; with
                        // NOPOC = 20 and index1 = 19 the triangle is (19, 0, 39).
                        triangles[index2, 1, 0] = index1;
                        triangles[index2, 1, 1] = index1 - (NOPOC - 1);
                        triangles[index2, 1, 2] = index1 + NOPOC;
                        index2++;

                        // index1 + 1 here is the first point of the next circle, which is the
                        // wrapped partner of index1 + NOPOC, e.g. (39, 0, 20).
                        triangles[index2, 1, 0] = index1 + NOPOC;
                        triangles[index2, 1, 1] = index1 - (NOPOC - 1);
                        triangles[index2, 1, 2] = index1 + 1;
                        index2++;

                        // Reset to -1 so the increment below starts the next circle at 0.
                        number = -1;
                    #endregion
                }

                index1++;
                number++;
            }
        }

        /// <summary>
        /// Compute and record the normal vector of each triangle 
        /// </summary>
        public static void GetNormalVectors()
        {
            vectors = new float[NOT, 3];  // [NOT: xyz], normal vector for each triangle
            int ti1, ti2, ti3;
            float[] vectA, vectB;
            float x, y, z;
            for(int i = 0; i < NOT; i++)
            {
                ti1 = triangles[i, 1, 0];
                ti2 = triangles[i, 1, 1];
                ti3 = triangles[i, 1, 2];
                vectA = GetVector(ti1, ti2); // vector xyz from ti2 to ti1
                vectB = GetVector(ti1, ti3);

                // Cross product of the two edge vectors, left unnormalised; its length is twice
                // the triangle's area, so larger triangles weigh more when summed into point
                // normals.
                x = vectA[1] * vectB[2] - vectA[2] * vectB[1];
                y = vectA[2] * vectB[0] - vectA[0] * vectB[2];
                z = vectA[0] * vectB[1] - vectA[1] * vectB[0];

                vectors[i, 0] = x;
                vectors[i, 1] = y;
                vectors[i, 2] = z;
            }
        }

        /// <summary>
        /// Get vector xyz from pointB to pointA
        /// </summary>
        public static float[] GetVector(int pointA, int pointB)
        {
            // Only pointB is wrapped into range; pointA is used as given.
            pointB %= NOAP;     // if the point is behind NOAP then take modulo
            float[] vect = new float[3];
            vect[0] = points[pointA, 0] - points[pointB, 0];      // x
            vect[1] = points[pointA, 1] - points[pointB, 1];      // y
            vect[2] = points[pointA, 2] - points[pointB, 2];      // z
            return vect;
        }
        /// <summary>
        /// SaveOutput - save information about triangles and points into an output file
        /// </summary>
        /// <param name="inname">name of input file</param>
        public static void SaveOutput(string inname)
        {
            string outFilename = inname + "_out.txt";
            // Opening without append truncates any existing file, so the appending writer below
            // starts from empty.
            StreamWriter fileClear = new StreamWriter(outFilename);     //clear
            fileClear.Close();

            using (StreamWriter outputFile = new StreamWriter(outFilename, true))       // true = append mode
            {
                // Format: triangle count, then per triangle three neighbour indices and three
                // vertex indices; then point count and x y z per point.
                outputFile.WriteLine(NOT);
                for (int i = 0; i < NOT; i++)
                {
                    outputFile.WriteLine(triangles[i, 0, 0] + " " + triangles[i, 0, 1] + " " + triangles[i, 0, 2] +
                        " " + triangles[i, 1, 0] + " " + triangles[i, 1, 1] + " " + triangles[i, 1, 2]);
                }
                outputFile.WriteLine(NOAP);
                for (int i = 0; i < NOAP; i++)
                {
                    outputFile.WriteLine(points[i, 0] + " " + points[i, 1] + " " + points[i, 2]);
                }


            }
        }

        public static void SetTrianglesNeighbour()
        {
            int ti1, ti2, ti3;
            for (int i = 0; i < NOT; i++)
            {
                // Even triangles are the first of each quad pair, odd ones the second. Index -1
                // marks a missing neighbour at the top or bottom circle.
                if (i % 2 == 0)
                {
                    ti1 = i + 1;        //same circle + 1
                    // The odd triangle of the same quad column one row above; with NOTIR = 40, i =
                    // 0 gives -39, which becomes -1.
                    ti2 = i - NOTIR+1;  //upper circle
                    if (ti2 > NOT || ti2 < 0) ti2 = -1;
    
                    if (i % NOTIR == 0)  //first triangle in circle
                    {
                        // The first triangle of a row borders the last triangle of that row,
                        // closing the ring; with NOTIR = 40, i = 0 gets 39.
                        ti3 = i + NOTIR - 1;   //first one in circle from behind
                    }
                    else ti3 = i - 1;

                    triangles[i, 0, 0] = ti1;
                    triangles[i, 0, 1] = ti2;
                    triangles[i, 0, 2] = ti3;
                }
                else
                {
                    ti1 = i + 1;
                    // The last odd triangle of a row wraps to the first triangle of the same row;
                    // i = 39 gives 40, which becomes 0.
                    if (ti1 % NOTIR == 0) ti1 -= NOTIR;
                    // The even triangle of the same quad column one row below.
                    ti2 = i + NOTIR - 1;    //lowe circle
                    if (ti2 < 0 || ti2 >= NOT ) ti2 = -1;
                    ti3 = i - 1;            //same circle

                    triangles[i, 0, 0] = ti1;
                    triangles[i, 0, 1] = ti2;
                    triangles[i, 0, 2] = ti3;
                }
            }
        }

        /// <summary>
        /// Calculate normal vectors of each point before normalization of normal vectors of points
        /// </summary>
        public static void GetNormalVectorsPoints()
        {
            vectorsPoint = new float[NOAP, 3];  //[NOAP: xyz] - normal vectors of points

            // GetNormalVectors must be executed before this method

            int ptr = -1;   // index of point    
            
            OpenGL4NET.Vector3[] vect = new Vector3[NOAP];    //normal vectors of points 
            
            for (int i = 0; i < NOT; i++)
            {
                #region for each triangle add normal vector to its points

                // Every triangle adds its normal to each of its three points, so a point's normal
                // becomes the sum over all triangles sharing it.
                ptr = triangles[i, 1, 0];  // return index of point
                vect[ptr].Add(new Vector3(vectors[i,0], vectors[i, 1], vectors[i, 2]));  // add new vector

                ptr = triangles[i, 1, 1];  // return index of point
                vect[ptr].Add(new Vector3(vectors[i, 0], vectors[i, 1], vectors[i, 2]));  // add new vector

                ptr = triangles[i, 1, 2];  // return index of point
                vect[ptr].Add(new Vector3(vectors[i, 0], vectors[i, 1], vectors[i, 2]));  // add new vector


                #endregion
            }


            #region  Normalize - the average of the value of each vector
            for (int i = 0; i < NOAP; i++)
            {
                // Normalising the sum gives the averaged direction; a plain average would differ
                // only in length.
                vect[i].Normalize();    //normalization
                vectorsPoint[i, 0] = vect[i].x;
                vectorsPoint[i, 1] = vect[i].y;
                vectorsPoint[i, 2] = vect[i].z;
            }
            #endregion 
        }

        /// <summary>
        /// Get a matrix for rotation around the y axis with defined angle
        /// </summary>
        /// <param name="radians">angle</param>
        /// <returns>rotation matrix around the y axis</returns>
        public static Matrix RotaceY(float radians)
        {
            var matrix = new OpenGL4NET.Matrix();
            
            matrix.m11 = (float)Math.Cos(radians);
            // Rotation about y takes its angle in radians, unlike RotaceZ.
            matrix.m31 = (float)Math.Sin(radians);
            matrix.m13 = (float)(-Math.Sin(radians));
            matrix.m33 = (float)Math.Cos(radians);
            matrix.m22 = 1;
            matrix.m44 = 1;

            return matrix;
        }

        /// <summary>
        /// Get a matrix for rotation around the z axis with defined angle
        /// </summary>
        /// <param name="angle">angle</param>
        /// <returns>rotation matrix around the z axis</returns>
        public static Matrix RotaceZ(float angle)
        {

            // Converts degrees to radians; -30 gives about -0.5236 rad.
            float alpha =  angle / 57.296f; // 57.296 = 180 / Pi     
            
            var matrix = new OpenGL4NET.Matrix();
            matrix.m11 = (float)Math.Cos(alpha);
            matrix.m12 = (float)Math.Sin(alpha);
            matrix.m21 = (float)(-Math.Sin(alpha));
            matrix.m22 = (float)Math.Cos(alpha);
            matrix.m33 = 1;
            matrix.m44 = 1;            

            return matrix;
        }
        
        
    }
}
