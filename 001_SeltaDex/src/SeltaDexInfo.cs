/*
 * Describes the SeltaDex plug-in library to Grasshopper: its name, icon, description, fixed Id and
 * author.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace SeltaDex
{
    public class SeltaDexInfo : GH_AssemblyInfo
    {
        public override string Name => "SeltaDex";

        public override Bitmap Icon => Properties.Resources.SeltaDex_Logo_Bitmap;

        public override string Description => "Life cycle assessment (kg CO2e, stages A1-A3) of building models with the SeltaDex database.";

        public override Guid Id => new Guid("f8a7578f-98ce-4f35-a887-1881268f8f66");

        public override string AuthorName => "SeltaDex";
    }
}
