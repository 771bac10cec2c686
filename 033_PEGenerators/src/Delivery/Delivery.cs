/*
 * Runs the delivery dialog on a row and, only if it was accepted, copies the new analysis and code
 * from the returned row into the original.
 */
using PEGenerators.Delivery.View;
using PECore;
using PEGenerators;
using PEModel;
using System;

namespace PEGenerators.Delivery
{
    public class Delivery : Generator
    {
        public override void Generate(object value)
        {
            RowModel row = (RowModel)value;
            DeliveryWindow deliveryWindow = new DeliveryWindow(row);
            deliveryWindow.ShowDialog();
            if (deliveryWindow.acceptResponse)
            {
                // Quantity, name and the other fields of the original row stay unchanged.
                row.RowAnalisys = deliveryWindow.returnRow.RowAnalisys;
                row.Code = deliveryWindow.returnRow.Code;
            }
        }

        public override void Call()
        {
            Console.WriteLine("Calling Delivery Strategy ...");
        }
    }
}
