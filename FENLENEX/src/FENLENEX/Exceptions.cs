/*
 * Exception type thrown when the left and right leg median delays differ too much.
 */
using System;

namespace FENLENEX
{
    public static class Exceptions
    {
        public class LeftRightLegDifferenceTooGreatException : Exception
        {
            public LeftRightLegDifferenceTooGreatException() : base()
            {
            }
        }
    }
}
