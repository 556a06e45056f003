/*
 * Sample plug-in: a ProdGraph subclass whose constructor sets the version, comment and input list
 * that info calls report, and whose DoGraph turns Payment, Rate and Years into a yearly savings
 * balance.
 */
using System.Globalization;
using Library;

namespace SamplePlan
{
    public class SamplePlan : ProdGraph
    {
        public SamplePlan()
        {
            VNum = "1.0";
            Comment = "Sample savings plan";
            Info["Inputs"] = "Payment Rate Years";
        }

        public override void DoGraph(ProdProfile Profile, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Graph TheGraph)
        {
            double ThePayment;
            double TheRate;
            int TheYears;
            int TheYear;
            double TheBalance;

            ThePayment = double.Parse(DataIn["Payment"], CultureInfo.InvariantCulture);
            TheRate = double.Parse(DataIn["Rate"], CultureInfo.InvariantCulture);
            TheYears = int.Parse(DataIn["Years"], CultureInfo.InvariantCulture);
            TheBalance = 0;
            for (TheYear = 1; TheYear <= TheYears; TheYear++)
            {
                // Each year pays in first, then grows by Rate percent, so 100 at 5 gives 105.00,
                // 215.25, then 331.01 (331.0125 rounded); Years 0 leaves no entries and a Total of
                // "0.00".
                TheBalance = (TheBalance + ThePayment) * (1 + TheRate / 100);
                TheGraph["Year" + TheYear] = TheBalance.ToString("0.00", CultureInfo.InvariantCulture);
            }
            DataOut["Total"] = TheBalance.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
