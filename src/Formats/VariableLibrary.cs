/*
 * Holds process-wide settings as public static fields, each paired with a property that reads and
 * writes it. Opacity and Weight fall back to defaults while their field is zero. Color turns a
 * stored color name into a hex color string. A fixed 50-by-3 string grid stores track distance
 * values by row and column. The remaining properties pass their field through unchanged, and since
 * every field is public, callers can also read or write the fields directly.
 */
using System;

namespace LoggerLib.Formats
{
    public static class VariableLibrary
    {
        public static decimal myOpacity = 0;
        /// <summary>
        /// A stored zero reads back as 0.75, so zero cannot be kept as an opacity; setting 0
        /// restores the default.
        /// </summary>
        public static decimal Opacity
        {
            get
            {
                if (myOpacity != 0)
                {
                    return myOpacity;
                }
                else
                {
                    return 0.75m;
                }
            }
            set
            {
                myOpacity = value;
            }
        }

        public static decimal myWeight = 0;
        /// <summary>
        /// Same rule as Opacity: a stored 0 reads back as 3.
        /// </summary>
        public static decimal Weight
        {
            get
            {
                if (myWeight != 0)
                {
                    return myWeight;
                }
                else
                {
                    return 3;
                }
            }
            set
            {
                myWeight = value;
            }
        }

        public static string colorTag;
        /// <summary>
        /// The getter compares the stored name exactly and case-sensitively against eight names.
        /// Any other value, including null, yields the same string as "Blue". The setter stores the
        /// name, not the hex value, so after setting "Red" the getter returns "#9E0508".
        /// </summary>
        public static string Color
        {
            get
            {
                if (colorTag == "Blue")
                {
                    return "#0000FF";
                }

                else if (colorTag == "Light Blue")
                {
                    return "#007FFF";
                }
                else if (colorTag == "Red")
                {
                    return "#9E0508";
                }
                else if (colorTag == "Light Red")
                {
                    return "#AF1E2D";
                }

                else if (colorTag == "Yellow")
                {
                    return "#FFFF00";
                }
                else if (colorTag == "Gold")
                {
                    return "#AADD00";
                }
                else if (colorTag == "Purple")
                {
                    return "#AA00FF";
                }
                else if (colorTag == "Light Purple")
                {
                    return "#8F5E99";
                }
                else
                {
                    return "#0000FF";
                }
            }
            set
            {
                colorTag = value;
            }
        }
        
        /// <summary>
        /// Fixed at 50 rows by 3 columns, and every cell starts as null. A row outside 0 to 49 or a
        /// column outside 0 to 2 throws IndexOutOfRangeException in the getter and setter below.
        /// </summary>
        public static string[,] trackDistances = new string[50, 3];

        /// <summary>
        /// Returns null for a cell that has never been set.
        /// </summary>
        public static string GetTrackDistances(int row, int column)
        {
            return trackDistances[row, column];
        }

        public static void SetTrackDistances(int row, int column, string distance)
        {
            trackDistances[row, column] = distance;
        }

        /// <summary>
        /// Guid fields hold Guid.Empty until they are assigned.
        /// </summary>
        public static Guid currentguid;
        public static Guid CurrentGuid
        {
            get
            {
                return currentguid;
            }
            set
            {
                currentguid = value;
            }
        }

        public static Guid agencyId;
        public static Guid AgencyId
        {
            get
            {
                return agencyId;
            }
            set
            {
                agencyId = value;
            }
        }

        public static Guid loggedUserId;
        public static Guid LoggedUserId
        {
            get
            {
                return loggedUserId;
            }
            set
            {
                loggedUserId = value;
            }
        }

        /// <summary>
        /// The string properties from here on read back null until they are assigned, and none of
        /// them checks or changes the value it is given.
        /// </summary>
        public static string k9vpFolderLocation;
        public static string K9vpFolderLocation
        {
            get
            {
                return k9vpFolderLocation;
            }
            set
            {
                k9vpFolderLocation = value;
            }
        }

        public static string currentTrackTextFileName;
        public static string CurrentTrackTextFileName
        {
            get
            {
                return currentTrackTextFileName;
            }
            set
            {
                currentTrackTextFileName = value;
            }
        }

        public static string farCel;
        public static string FarCel
        {
            get
            {
                return farCel;
            }
            set
            {
                farCel = value;
            }
        }

        public static string currentDirectory;
        public static string CurrentDirectory
        {
            get
            {
                return currentDirectory;
            }
            set
            {
                currentDirectory = value;
            }
        }

        public static string callingApp;
        public static string CallingApp
        {
            get
            {
                return callingApp;
            }
            set
            {
                callingApp = value;
            }
        }
    }
}
