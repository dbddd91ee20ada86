using Xunit;

namespace IPO_SO.Tests.IPOSO_Dictionaries {
  public class AdmTerritoriesTests {
    [Fact]
    public void FilterChangedBeforeTerritoriesAreLoadedDoesNotThrow() {
      // Список СОАТО ещё не загружен (вкладка скрыта или файла справочника нет)
      var vm = new Vm_70_DictionariesSO();
      vm.AdmFilter = "Минск";
      vm.AdmFilterMatchKind = 1;
      Assert.Null(vm.AdmSource);
    }
  }
}
