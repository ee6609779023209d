// Stands in for Emgu.CV's Matrix<TDepth>: a single-channel OpenCvSharp.Mat of TDepth elements.
using System;

namespace Emgu.CV
{
    public class Matrix<TDepth> : CvArray<TDepth> where TDepth : struct
    {
        /// <summary>A zero-filled rows x cols matrix.</summary>
        public Matrix(int rows, int cols)
        {
            CvMat = OpenCvSharp.Mat.ZerosMat(rows, cols, CvArrays.Depth(typeof(TDepth)));
        }

        /// <summary>A column vector (data.Length x 1) holding a copy of data.</summary>
        public Matrix(TDepth[] data)
        {
            CvMat = new OpenCvSharp.Mat(data.Length, 1, CvArrays.Depth(typeof(TDepth)));
            new Mat(CvMat, false).SetTo(data);
        }

        private Matrix(OpenCvSharp.Mat mat)
        {
            CvMat = mat;
        }

        public TDepth this[int row, int col]
        {
            get { return CvMat.Get<TDepth>(row, col); }
            set { CvMat.Set(row, col, value); }
        }

        /// <summary>Row index as a 1 x Cols matrix sharing this matrix's data.</summary>
        public Matrix<TDepth> GetRow(int row)
        {
            return new Matrix<TDepth>(CvMat.Row(row));
        }

        /// <summary>A copy of the elements.</summary>
        public TDepth[,] Data
        {
            get
            {
                var data = new TDepth[Rows, Cols];
                for (int r = 0; r < Rows; r++)
                {
                    for (int c = 0; c < Cols; c++)
                    {
                        data[r, c] = CvMat.Get<TDepth>(r, c);
                    }
                }
                return data;
            }
        }
    }
}
