/*
 * Holds an open flag and a name, which the constructor leaves at their initial values.
 */
using System;

namespace I3CHub.Devices
{
    public class MainBoard 
    {

        public bool isOpen=false;
        private string Name = "";

        public MainBoard(String _name)
        {

        }

    }
}
