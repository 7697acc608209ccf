using System;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// Builds the scene and runs the player loop, taking console commands between frames.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            SceneBuilder.Build();
            PlayerConsole.Run(Console.In);
        }
    }
}
