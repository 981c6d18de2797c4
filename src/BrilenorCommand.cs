/*
 * Holds one command as a BrilenorCommandType kind with an integer value.
 */
using Brilenor.Bridge;
using UnityEngine;

namespace Brilenor.UnityKit.OSX
{
    public class BrilenorCommand
    {
        public BrilenorCommandType type { get; set; }
        public int value { get; set; }
    }
}
