/*
 * Declares StringHandler, a callback type for methods that take one string.
 */
using GDTParser;
using PelraDexValidator;
using PelraDexValidator.PWV;
using System;
using System.Windows;

namespace AbpiMdApp.Connectivity {
    public delegate void StringHandler(String data);
}
