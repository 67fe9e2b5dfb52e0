using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Beldevo.Year_2021_Rep.Model;

// PLACEHOLDER: to be written (issue 5)
namespace Beldevo.Year_2021_Rep.DataTransService
{
    public class CodeInfo { public string Year { get; set; } public int SchoolCount { get; set; } }
}
