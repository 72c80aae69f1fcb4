using System;
using System.Windows.Forms;
using BrisaVo;

namespace AldeNix
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			// 启动参数在启动游戏时原样传给游戏
			GameConfig.CommandLineArgs = args;
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}
}
