/*
 * Reads one worksheet of an Excel file into nested Hashtables so PML code can use the cells as
 * strings. Row 1 sets how many columns are read, and rows are taken until column 1 is empty.
 */
using System;
using System.IO;
using System.Collections;
using Aveva.PDMS.PMLNet;
using OfficeOpenXml;


namespace EPPlusOBJ
{
    [PMLNetCallable]
    public class EPPlusObject
    {
        [PMLNetCallable]
        public void Assign(EPPlusObject that)
        { }

        [PMLNetCallable]
        public EPPlusObject() { }

        //1. 打开Excel文件
        [PMLNetCallable]
        public Hashtable ReadXlsx(String FilePath)
        {
            FileInfo newFile = new FileInfo(FilePath);
            using (ExcelPackage package = new ExcelPackage(newFile))
            {
                ExcelWorksheet worksheet = package.Workbook.Worksheets[1]; //打开第一个sheet
                // MaxCol counts the filled cells in row 1 before the first empty one. If A1 to C1
                // are filled and D1 is empty, i reaches 4 and MaxCol becomes 3.
                int MaxCol = 0;
                for (int i = 1; i < 100; ++i)
                {
                    if (worksheet.Cells[1, i].Value == null || worksheet.Cells[1, i].Value.ToString() == "" )
                    {
                        MaxCol = i - 1;
                        break;
                    }
                }

                Hashtable info = new Hashtable();
                // Row 1 is stored as well, under key 1.
                for (Int32 rowNum = 1; rowNum < 100000; rowNum++)
                {
                    if (worksheet.Cells[rowNum, 1].Value == null || worksheet.Cells[rowNum, 1].Value.ToString() == "")
                    {
                        break;
                    }
                    else
                    {
                        Hashtable row = new Hashtable();
                        for (Int32 j = 1; j <= MaxCol; ++j)
                        {
                            // Empty cells become "", so each row holds MaxCol entries keyed 1 to
                            // MaxCol.
                            row.Add(j, worksheet.Cells[rowNum, j].Value == null ? "" : worksheet.Cells[rowNum, j].Value.ToString());
                        }
                                                
                        info.Add(rowNum, row);
                    }
                }
                return info;
            }
        }


    }
}
