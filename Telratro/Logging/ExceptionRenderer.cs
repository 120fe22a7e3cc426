/*
 * Writes an exception through log4net's default renderer and then appends the entries of its Data
 * dictionary, walking the inner-exception chain first. Because the recursion runs before the
 * current exception's own entries are written, the innermost exception's data comes out first and
 * the outermost exception's data comes out last.
 */
using System;
using System.IO;
using log4net.ObjectRenderer;

namespace Telratro.Logging
{
    class ExceptionRenderer : IObjectRenderer
    {
        private readonly IObjectRenderer _defaultRenderer = new DefaultRenderer();

        #region IObjectRenderer Members

        public void RenderObject(RendererMap rendererMap, object obj, TextWriter writer)
        {
            _defaultRenderer.RenderObject(rendererMap, obj, writer);
            // The cast requires that this renderer is only used for Exception objects; any other
            // object throws InvalidCastException here.
            PrintExceptionData((Exception) obj, writer);
        }
        #endregion

        private static void PrintExceptionData(Exception ex, TextWriter writer)
        {
            Exception innerEx = ex.InnerException;
            if (innerEx != null)
            {
                PrintExceptionData(innerEx, writer);
            }
            // The header is written only when there is data, so exceptions with empty Data add
            // nothing after the default output.
            if (ex.Data.Count > 0)
            {
                writer.WriteLine($"\n--- Additional data for {ex.GetType()}:");
            }
            foreach (object key in ex.Data.Keys)
            {
                writer.WriteLine($"{key}: {ex.Data[key]}");
            }
        }
    }
}
