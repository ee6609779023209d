/*
 * Training stop criteria: an iteration cap and a tolerance.
 */
namespace BELNEREN.DeepLearning.Models
{
    public class TrainingParameters
    {
       public int MaxIterations { get; set; } = 1000;

       public double EpsValue { get; set; } = 0.0001;

        public double Eps
        {
            get
            {
                // Scaled by 1/1000, so the default 0.0001 gives 0.0000001.
                return EpsValue / 1000.0;
            }
        }
    }
}
