/*
 * Converts between Xbox controller control values and readable button names, using one static
 * table where each row holds an internal name, a button name and a numeric value stored as text.
 * Both lookups parse that text on every call and skip any row that does not parse as an integer. A
 * separate method lists all values of the GTA.Control enum.
 */
using GTA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VehicleControl
{
    public class ControllerKeyNames
    {
        /// <summary>
        /// Column 2 holds the numeric value as a string, so it is converted wherever it is read.
        /// The "None" row maps -1 back to "None".
        /// </summary>
        public static string[,] Xbox =
        {
            {"None","None","-1"},
            {"FrontendDown", "DpadDown","187"},
            {"FrontendUp" ,"DpadUp","188"},
            {"FrontendLeft" , "DpadLeft","189"},
            {"FrontendRight" , "DpadRight","190"},
            {"FrontendRdown" , "NA","191",},
            {"FrontendRup" , "NA","192",},
            {"FrontendRleft" , "NA","193",},
            {"FrontendRright" , "NA","194",},
            {"FrontendAxisX" , "LeftStickX","195"},
            {"FrontendAxisY" , "LeftStickY","196"},
            {"FrontendRightAxisX" , "RightStickX","197",},
            {"FrontendRightAxisY" , "RightStickY","198",},
            {"FrontendPause" , "Start","199",},
            {"FrontendPauseAlternate" , "Start2","200" },
            {"FrontendAccept" , "A","201"},
            {"FrontendCancel" , "B","202"},
            {"FrontendX" , "X","203"},
            {"FrontendY" , "Y","204"},
            {"FrontendLb" , "LeftShoulder","205",},
            {"FrontendRb" , "RightShoulder","206",},
            {"FrontendLt" , "LeftTrigger","207"},
            {"FrontendRt" , "RightTrigger","208"},
            {"FrontendLs" , "LeftStickClick","209"},
            {"FrontendRs" , "RightStickClick","210"},

            {"FrontendSelect" , "Back","217",},

        };

        public static List<int> GetAllControlsValue()
        {
            var arr = new List<int>();
            for (var i = 0; i < Xbox.GetLength(0); i++)
            {
                int convertedValue = -1;
                // Every current row parses, so the returned list includes -1 from the "None" row
                // and keeps table order.
                bool parsed = int.TryParse(Xbox[i, 2], out convertedValue);
                if (parsed)
                    arr.Add(convertedValue);

            }
            return arr;
        }

        public static string GetControlName(int control)
        {
            for (var i=0; i<Xbox.GetLength(0); i++)
            {
                int val = -1;

                bool parsed = int.TryParse(Xbox[i, 2], out val);
                if (parsed)
                {
                    // The first matching row wins. For example, 191 yields "NA" and 201 yields
                    // "A".
                    if (val == control)
                        return Xbox[i, 1];
                }

            }
            // Reached for any value missing from the table, such as 999.
            return "None";
        }


        //Function to get all the Control values from gta 
        public static List<GTA.Control> GetAllControls()
        {
           // Enum.GetValues returns an array of the enum's defined values, which is cast to the
           // typed array and copied into a list.
           var arr= (GTA.Control[])Enum.GetValues(typeof(GTA.Control));
            return arr.ToList();
        }


    }
}
