/*
 * Runs the calibration dialog on a row and, if accepted, replaces only the row's analysis with the
 * calibrated one; Call just writes a console message.
 */
using PEGenerators.Calibrate.View;
using PECore;
using PEGenerators;
using PEModel;
using System;

namespace PEGenerators.Calibrate
{
    public class Calibrate : Generator
    {
        public override void Generate(object value)
        {
            RowModel row = (RowModel)value;
            CalibrateWindow calibrateWindow = new CalibrateWindow(row);
            calibrateWindow.ShowDialog();
            if (calibrateWindow.acceptResponse)
            {
                // Code and the other fields are not copied back.
                row.RowAnalisys = calibrateWindow.returnRow.RowAnalisys;
            }
        }


        public override void Call()
        {
            Console.WriteLine("Calling Calibrate Generator ... ");
        }
    }
}
