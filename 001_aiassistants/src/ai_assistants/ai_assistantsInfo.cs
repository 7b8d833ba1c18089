using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace ai_assistants
{
    /// <summary>
    /// Plugin metadata shown by Grasshopper for this assembly.
    /// </summary>
    public class ai_assistantsInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return "ai_assistants_gh";
            }
        }
        public override Bitmap Icon
        {
            get
            {
                //Return a 24x24 pixel bitmap to represent this GHA library.
                return ai_assistants_gh.Properties.Resources.ai_logo_small;
            }
        }
        public override string Description
        {
            get
            {
                //Return a short string describing the purpose of this GHA library.
                return "Turn GH scripts into AI assistants and talk to them through ChatGPT. See instructions and example files in food4rhino.";
            }
        }
        public override Guid Id
        {
            get
            {
                // This Id identifies the plugin assembly and must stay the same between releases.
                return new Guid("a9830377-ac55-4122-87e6-e8aa5e6b2d02");
            }
        }

        public override string AuthorName
        {
            get
            {
                //Return a string identifying you or your company.
                return "Sample Design Studio";
            }
        }
        public override string AuthorContact
        {
            get
            {
                //Return a string representing your preferred contact details.
                return "contact@sample-studio.example";
            }
        }

        public override string AssemblyVersion
        {
            get
            {
                return "1.3.0";
            }
        }
    }
}
