using System;
using Grasshopper.Kernel;

namespace LibraGH
{
    /// <summary>
    /// Assembly information that Grasshopper reads to list and describe this plug-in library.
    /// </summary>
    public class LibraGHInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return "LibraGH";
            }
        }
        /// <summary>
        /// Returned as display text, so it is not parsed as a numeric version.
        /// </summary>
        public override string Version
        {
            get
            {
                return "version 1.4.5";
            }
        }
        public override System.Drawing.Bitmap Icon
        {
            get
            {
                //Return a 24x24 pixel bitmap to represent this GHA library.
                return null;
            }
        }
        public override string Description
        {
            get
            {
                //Return a short string describing the purpose of this GHA library.
                return "The implementation of a grammar for the generation of structural topologies";
            }
        }
        /// <summary>
        /// Grasshopper identifies the library by this Guid, so it must stay fixed across builds.
        /// </summary>
        public override Guid Id
        {
            get
            {
                return new Guid("b7588e62-67bf-4f6a-a0ba-9ec50fdbc9a0");
            }
        }

        public override string AuthorName
        {
            get
            {
                //Return a string identifying you or your company.
                return "Dr.sc. Alex Sample";
            }
        }
        public override string AuthorContact
        {
            get
            {
                //Return a string representing your preferred contact details.
                return "author@mail.example";
            }
        }
    }
}
