using System.Runtime.CompilerServices;

// The Pdfium bindings are internal; the tests render a page through them.
[assembly: InternalsVisibleTo("Syvelio.Tests")]
