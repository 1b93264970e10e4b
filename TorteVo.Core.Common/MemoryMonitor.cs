/*
 * Holds four memory figures in megabytes, filled by GetDeviceInfo from the Visual Basic
 * ComputerInfo class. Until that call they read 0, and the public setters let any caller overwrite
 * them.
 */
namespace TorteVo.Core.Common
{
  public static class MemoryMonitor
  {
      /// <summary>
      /// Each field keeps its last value until GetDeviceInfo runs again or a setter changes it.
      /// </summary>
      private static ulong totalPhysicalMemory=0;//总的物理内存
      private static ulong totalVirtualMemory=0;//总的虚拟内存
      private static ulong availablePhysicalMemory=0;//可获取的物理内存
      private static ulong availableVirtualMemory=0;//可获取的虚拟内存

      public static ulong TotalPhysicalMemory
      {
          get { return MemoryMonitor.totalPhysicalMemory; }
          set { MemoryMonitor.totalPhysicalMemory = value; }
      }
      public static ulong TotalVirtualMemory
      {
          get { return MemoryMonitor.totalVirtualMemory; }
          set { MemoryMonitor.totalVirtualMemory = value; }
      }
      public static ulong AvailablePhysicalMemory
      {
          get { return MemoryMonitor.availablePhysicalMemory; }
          set { MemoryMonitor.availablePhysicalMemory = value; }
      }
      public static ulong AvailableVirtualMemory
      {
          get { return MemoryMonitor.availableVirtualMemory; }
          set { MemoryMonitor.availableVirtualMemory = value; }
      }
    /// <summary>
    /// 获取设备的信息
    /// </summary>
      public static void GetDeviceInfo()
      {
          Microsoft.VisualBasic.Devices.ComputerInfo ci = new Microsoft.VisualBasic.Devices.ComputerInfo();
        
          // Two integer divisions by 1024 turn bytes into whole megabytes and drop the remainder:
          // 8,589,934,592 bytes gives 8192, and 1,500,000 gives 1.
          totalPhysicalMemory = ci.TotalPhysicalMemory / 1024 / 1024;
          totalVirtualMemory = ci.TotalVirtualMemory / 1024 / 1024;
          availablePhysicalMemory = ci.AvailablePhysicalMemory / 1024 / 1024;
          availableVirtualMemory = ci.AvailableVirtualMemory / 1024 / 1024;
      }
    
  }
}
