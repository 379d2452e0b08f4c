/*
 * Data types for batch shell creation and story setup. ShellRequest describes one shell by its
 * list of joints, its kind and its section. ShellBatchResult tallies a batch the same way
 * BatchResult does for frames. StoryDefinition is the name and height given as input, while
 * StoryInfo adds an index and an elevation.
 */
using MIBEZO.Core.Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MIBEZO
{
    public sealed class ShellRequest
    {
        /// <summary>
        /// Keeps the caller's joint list reference as given, so later changes to that list show
        /// through Joints.
        /// </summary>
        public ShellRequest(IReadOnlyList<int> joints, ShellKind kind, int section)
        {
            Joints = joints;
            Kind = kind;
            Section = section;
        }

        public IReadOnlyList<int> Joints { get; private set; }
        public ShellKind Kind { get; private set; }
        public int Section { get; private set; }
    }

    public sealed class ShellBatchResult
    {
        public int Requested { get; set; }
        public int Created { get; set; }
        public int Skipped { get; set; }
        public int Failed { get; set; }
        public bool Cancelled { get; set; }
        /// <summary>
        /// Skipped shells do not count against Success; any failure or a cancel makes it false.
        /// </summary>
        public bool Success { get { return Failed == 0 && !Cancelled; } }
        public List<int> ShellIndices { get; private set; } = new List<int>();
        public List<string> Errors { get; private set; } = new List<string>();
    }

    public sealed class ShellSectionInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public int MaterialIndex { get; set; }
        public double Thickness { get; set; }
    }

    /// <summary>
    /// Input form of a story: only a name and a height, with no index or elevation.
    /// </summary>
    public sealed class StoryDefinition
    {
        public StoryDefinition(string name, double height)
        {
            Name = name;
            Height = height;
        }

        public string Name { get; set; }
        public double Height { get; set; }
    }

    public sealed class StoryInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public double Height { get; set; }
        public double Elevation { get; set; }
    }
}
