// Stands in for Emgu.CV.ML (SVM, ANN_MLP, TrainData) and Emgu.CV's FileStorage/FileNode, handed on to
// OpenCvSharp.ML and OpenCvSharp.FileStorage. Saved models are OpenCV's own files.
using Emgu.CV.ML.MlEnum;
using Emgu.CV.Structure;
using System;

namespace Emgu.CV
{
    /// <summary>An XML/YAML/JSON storage file of OpenCV.</summary>
    public class FileStorage : IDisposable
    {
        [Flags]
        public enum Mode
        {
            Read = 0,
            Write = 1,
            Append = 2,
            Memory = 4,
            FormatXml = 8,
            FormatYaml = 16,
            FormatJson = 24
        }

        internal OpenCvSharp.FileStorage Storage { get; private set; }

        public FileStorage(string source, Mode flags, string encoding = null)
        {
            Storage = new OpenCvSharp.FileStorage(source, (OpenCvSharp.FileStorage.Modes)flags, encoding);
        }

        /// <summary>The top-level node of that name (an empty node when there is none).</summary>
        public FileNode GetNode(string nodeName)
        {
            return new FileNode(Storage[nodeName]);
        }

        public void Dispose()
        {
            Storage?.Dispose();
            Storage = null;
        }
    }

    /// <summary>A node of a FileStorage.</summary>
    public class FileNode : IDisposable
    {
        internal OpenCvSharp.FileNode Node { get; private set; }

        internal FileNode(OpenCvSharp.FileNode node)
        {
            Node = node;
        }

        public bool IsEmpty { get { return Node == null || Node.Empty; } }

        public void Dispose()
        {
            Node?.Dispose();
            Node = null;
        }
    }
}

namespace Emgu.CV.ML
{
    /// <summary>Samples and their responses to train a model on.</summary>
    public class TrainData : IDisposable
    {
        internal IInputArray Samples { get; }
        internal DataLayoutType Layout { get; }
        internal IInputArray Responses { get; }

        public TrainData(IInputArray samples, DataLayoutType type, IInputArray response)
        {
            Samples = samples;
            Layout = type;
            Responses = response;
        }

        /// <summary>
        /// Dispose does nothing here because the stub only keeps references to the given samples
        /// and responses, whereas Emgu.CV builds native train data that Dispose frees.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>What SVM and ANN_MLP share: train, predict, save to a file and read back from a FileNode.</summary>
    public abstract class StatModel : IDisposable
    {
        internal OpenCvSharp.ML.StatModel Model { get; set; }

        /// <summary>
        /// This stub ignores the flags argument, while Emgu.CV passes it on to the model's
        /// training.
        /// </summary>
        public bool Train(TrainData trainData, int flags = 0)
        {
            return Model.Train(CvArrays.ToCv(trainData.Samples), (OpenCvSharp.ML.SampleTypes)trainData.Layout, CvArrays.ToCv(trainData.Responses));
        }

        /// <summary>Predicts each sample; results (when given) receives one value per sample. Returns the first.</summary>
        public float Predict(IInputArray samples, IOutputArray results = null, int flags = 0)
        {
            using (var output = new OpenCvSharp.Mat())
            {
                float first = Model.Predict(CvArrays.ToCv(samples), output, (OpenCvSharp.ML.StatModel.Flags)flags);
                if (results != null)
                {
                    output.CopyTo(CvArrays.ToCv(results));
                }
                return first;
            }
        }

        public void Save(string fileName)
        {
            Model.Save(fileName);
        }

        public void Read(FileNode node)
        {
            Model.Read(node.Node);
        }

        public void Dispose()
        {
            Model?.Dispose();
            Model = null;
        }
    }

    public class SVM : StatModel
    {
        public enum SvmType
        {
            CSvc = 100,
            NuSvc = 101,
            OneClass = 102,
            EpsSvr = 103,
            NuSvr = 104
        }

        public enum SvmKernelType
        {
            Custom = -1,
            Linear = 0,
            Poly = 1,
            Rbf = 2,
            Sigmoid = 3,
            Chi2 = 4,
            Inter = 5
        }

        private OpenCvSharp.ML.SVM Svm { get { return (OpenCvSharp.ML.SVM)Model; } }

        public SVM()
        {
            Model = OpenCvSharp.ML.SVM.Create();
        }

        public double C { get { return Svm.C; } set { Svm.C = value; } }

        public SvmType Type { get { return (SvmType)Svm.Type; } set { Svm.Type = (OpenCvSharp.ML.SVM.Types)value; } }

        public double Gamma { get { return Svm.Gamma; } set { Svm.Gamma = value; } }

        public MCvTermCriteria TermCriteria
        {
            get { return MCvTermCriteria.FromTermCriteria(Svm.TermCriteria); }
            set { Svm.TermCriteria = value.ToTermCriteria(); }
        }

        public void SetKernel(SvmKernelType kernelType)
        {
            Svm.KernelType = (OpenCvSharp.ML.SVM.KernelTypes)kernelType;
        }
    }

    public class ANN_MLP : StatModel
    {
        public enum AnnMlpActivationFunction
        {
            Identity = 0,
            SigmoidSym = 1,
            Gaussian = 2
        }

        public enum AnnMlpTrainMethod
        {
            Backprop = 0,
            Rprop = 1
        }

        private OpenCvSharp.ML.ANN_MLP Ann { get { return (OpenCvSharp.ML.ANN_MLP)Model; } }

        public ANN_MLP()
        {
            Model = OpenCvSharp.ML.ANN_MLP.Create();
        }

        public MCvTermCriteria TermCriteria
        {
            get { return MCvTermCriteria.FromTermCriteria(Ann.TermCriteria); }
            set { Ann.TermCriteria = value.ToTermCriteria(); }
        }

        /// <summary>The neurons per layer, input first, as a vector of ints.</summary>
        public void SetLayerSizes(IInputArray layerSizes)
        {
            Ann.SetLayerSizes(CvArrays.ToCv(layerSizes));
        }

        public void SetActivationFunction(AnnMlpActivationFunction function, double param1 = 0, double param2 = 0)
        {
            Ann.SetActivationFunction((OpenCvSharp.ML.ANN_MLP.ActivationFunctions)function, param1, param2);
        }

        public void SetTrainMethod(AnnMlpTrainMethod method = AnnMlpTrainMethod.Rprop, double param1 = 0, double param2 = 0)
        {
            Ann.SetTrainMethod((OpenCvSharp.ML.ANN_MLP.TrainingMethods)method, param1, param2);
        }
    }
}
