using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Beldevo.Year_2021_Rep.Model;

// PLACEHOLDER: to be written (issue 5)
namespace Beldevo.Year_2021_Rep.DataTransService
{
    public class ClassificationInfo { public string DQDM { get; set; } }
}
