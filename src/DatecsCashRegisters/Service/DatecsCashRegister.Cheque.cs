/*
 * Prints the item lines of a fiscal sale or refund receipt on a Datecs device, and checks a
 * finished cheque operation by comparing the device's total income before and after it.
 * ProceedSales is the entry point: it may print the table number, then picks a detailed
 * per-order-item layout or a summary per-sale layout. The detailed layout falls back to the
 * summary one when the cheque has prepayments. Both layouts pass one running prepayment sum by
 * reference to PrintReceiptLine, so it is used up across lines in print order. Any failure inside
 * ProceedSales cancels the open receipt and is rethrown as PaymentActionFailedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Devices;
using Resto.Front.Api.DatecsCashRegisterPlugin.Extensions;
using Resto.Front.Api.DatecsCashRegisterPlugin.Models;
using Resto.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Resto.Front.Api.DatecsCashRegisterPlugin.Service.DatecsExecuteCommands;
using Resto.Front.Api.DatecsCashRegisterPlugin.Service.Project;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisters.Service
{
    sealed partial class DatecsCashRegister : ICashRegister
    {
        /// <summary>
        /// Builds the expected change in device totals from the cheque. For example, cash 50 with
        /// card payments 30 and 20 gives an expected total income change of 100, or -100 for a
        /// refund. Only the total income change is compared by the overload below.
        /// </summary>
        private bool IsChequeOperationSuccessful(ChequeTask chequeTask, VerifierState stateBefore, VerifierState currentState)
        {
            decimal cashSumDiff = chequeTask.CashPayment;
            decimal totalIncomeSumDiff = chequeTask.CashPayment + chequeTask.CardPayments.Sum(item => item.Sum);
            if (chequeTask.IsRefund)
            {
                cashSumDiff = -cashSumDiff;
                totalIncomeSumDiff = -totalIncomeSumDiff;
            }
            return IsChequeOperationSuccessful(stateBefore, currentState, cashSumDiff, totalIncomeSumDiff);
        }

        private bool IsChequeOperationSuccessful(VerifierState stateBefore, VerifierState currentState, decimal expectedCashSumDiff, decimal expectedTotalIncomeSumDiff)
        {
            // The result is true when either state lacks a total, since there is nothing to
            // compare, or when the change matches exactly. For example, before 100 and now 200
            // with an expected 100 gives true, while now 190 gives false.
            if (currentState.TotalIncomeSum == null || stateBefore.TotalIncomeSum == null ||
                currentState.TotalIncomeSum - stateBefore.TotalIncomeSum == expectedTotalIncomeSumDiff)
            {
                if (currentState.TotalIncomeSum != null && stateBefore.TotalIncomeSum != null)
                {
                    PluginContext.Log.InfoFormat(
                        $"Total income sum deviation: expected diff: {expectedTotalIncomeSumDiff}, but actual diff is: {currentState.TotalIncomeSum.Value - stateBefore.TotalIncomeSum.Value}");
                }

                return true;
            }

            return false;
        }

        private VerifierState GetCurrentState()
        {
            // Reads the live total income sum from the device through GetTotalIncomeSum.
            decimal totalIncomeSum = GetTotalIncomeSum();
            return new VerifierState
            {
                TotalIncomeSum = totalIncomeSum
            };
        }

        private static VerifierState GetStateBefore(IOperationDataContext operationDataContext)
        {
            // The operation context's custom data carries the serialized state taken before the
            // operation. When that data is null or empty, this returns null instead of a state.
            return string.IsNullOrEmpty(operationDataContext.GetCustomData()) ? null : VerifierState.DeserializeState(operationDataContext.GetCustomData());
        }

        #region Обработка чека

        /// <summary>
        ///     Печать чека
        /// </summary>
        /// <param name="chequeTask">Данные по чеку</param>
        private void ProceedSales(ChequeTask chequeTask, bool IsPaymentTypeFastReplacement)
        {
            _log.StartMethod($"IsPaymentTypeFastReplacement is {IsPaymentTypeFastReplacement}");
            try
            {
                // The table or order text is printed only when the register info enables it and
                // the cheque has a localized table number.
                if (_cashRegisterInfo.PrintOrderNumber && !string.IsNullOrEmpty(chequeTask.TableNumberLocalized))
                {
                    _log.DebugInfo("Printing table and order:", chequeTask.TableNumberLocalized);
                    FiscalCommand(() => ExecuteReceipt.ReceiptFiscalText(_fP, chequeTask.TableNumberLocalized));
                }

                _log.DebugInfo($"Printing fullCheque = {_cashRegisterInfo.FullCheque}");
                // The layout is chosen by the settings flag: true gives per-order-item detail with
                // modifiers, false gives one line per cheque sale.
                if (_datecsCashRegisterSettings.FullChequeSetting.Value)
                {
                       ProceedSalesDetailed(chequeTask, IsPaymentTypeFastReplacement);
                }
                else
                {
                   ProceedSalesSummary(chequeTask, IsPaymentTypeFastReplacement);
                }
            }
            catch (Exception er)
            {
                _log.DebugError(er);
                // Если на каком-то этапе возникла ошибка - надо отменить операцию на фискальнике
                ExecuteReceipt.ReceiptCancel(_fP);
                // Only the message of the original exception is carried into the payment failure.
                throw new PaymentActionFailedException(er.Message);
            }
            // This is reached only when no step threw.
            _log.FinishMethod();
        }

        private void ProceedSalesDetailed(ChequeTask chequeTask, bool IsPaymentTypeFastReplacement)
        {
            //пока в детальном режиме не печатаем предоплаты, поэтому делаем суммарный вывод
            if (chequeTask.PrepaymentIds.Count > 0)
            {
                // Cheques with any prepayment ids are printed in the summary layout instead.
                ProceedSalesSummary(chequeTask, IsPaymentTypeFastReplacement);
                return;
            }

            //если нет предоплаты, то печатаем с детализацией
            var billTask = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
            var prepaymentSum = chequeTask.PrepaymentSum;

            // A divider goes before the first item, and another follows each item and its
            // modifiers, so every item block is separated.
            FiscalCommand(() => ExecuteReceipt.ReceiptDividerLine(_fP));

            foreach (var item in PluginItemFactory.GetOrderItems(billTask))
            {
                // An item with an empty TaxId is printed in tax group "Б".
                string taxGroup = string.IsNullOrEmpty(item.TaxId) ? "Б" : item.TaxId;
                
                // Quantity is formatted with three decimals and price with two, the same as in the
                // summary layout.
                string quantity = SalesHelper.DecimalToFormattedStrings(item.Amount, "F3");
                string singlePrice = SalesHelper.DecimalToFormattedStrings(item.Price, "F2");

                PrintReceiptLine(item.NameProduct, item.ResultSum, item.Discount, item.Increase, taxGroup, singlePrice, quantity, ref prepaymentSum);

                // Modifiers print right after their parent item and draw on the same running
                // prepayment sum.
                foreach (var modifier in item.Modifiers)
                {
                    taxGroup = string.IsNullOrEmpty(modifier.TaxId) ? "Б" : modifier.TaxId;

                    quantity = SalesHelper.DecimalToFormattedStrings(modifier.Amount, "F3");
                    singlePrice = SalesHelper.DecimalToFormattedStrings(modifier.Price, "F2");

                    PrintReceiptLine(modifier.NameProduct, modifier.ResultSum, modifier.Discount, modifier.Increase, taxGroup, singlePrice, quantity, ref prepaymentSum);
                }


                FiscalCommand(() => ExecuteReceipt.ReceiptDividerLine(_fP));

            }


        }

        private void SetDiscountOrIncrease(decimal? saleSum, decimal saleIncrease, decimal saleDiscount, string taxGroup, string singlePrice, string quantity, string firstPartName, string secondPartName, ref decimal prepaymentSum)
        {
            _log.StartMethod();
            // A nonzero prepayment is used up line by line. For example, with a prepayment of 300,
            // a 120 sale takes 120 and leaves 180, and the next 250 sale takes 180 and leaves 0.
            // The amount taken is printed as a negative adjustment.
            if (prepaymentSum != 0)
            {
                decimal preSum = Math.Min(prepaymentSum, saleSum ?? 0);
                prepaymentSum = prepaymentSum - preSum;

                decimal paySum = -preSum;

                //Если не устанавливается и не печатается надбавка(существует возможность наложения обеих типов наценок), то необходимо обработать поле скидки
                decimal overlayDiscount;
                SalesHelper.GetDiscountOrIncreaseAmount(saleIncrease, saleDiscount, out overlayDiscount);
                // When there is no increase, the discount from GetDiscountOrIncreaseAmount is
                // added to the negative prepayment share. Otherwise only the prepayment share is
                // printed.
                string increaseDiscountAmount = SalesHelper.DecimalToFormattedStrings(saleIncrease == 0 ? paySum + overlayDiscount : paySum, "F2");
                
                FiscalCommand(() => ExecuteReceipt.SaleDiscountOrIncrease(_fP, firstPartName, secondPartName, taxGroup, singlePrice, quantity, increaseDiscountAmount));
            }
            else if (saleDiscount > 0 || saleIncrease > 0)
            {
                // With no prepayment left, the discount or increase is printed only when one is
                // positive; when both are zero, nothing is printed.
                decimal increaseDiscountAmount;
                SalesHelper.GetDiscountOrIncreaseAmount(saleIncrease, saleDiscount, out increaseDiscountAmount);
                string increaseDiscountAmountString = SalesHelper.DecimalToFormattedStrings(increaseDiscountAmount, "F2");
                FiscalCommand(() => ExecuteReceipt.SaleDiscountOrIncrease(_fP, firstPartName, secondPartName, taxGroup, singlePrice, quantity, increaseDiscountAmountString));
            }
            _log.FinishMethod();
        }

        //Печать суммарной информации о продажах(не детально)
        private void ProceedSalesSummary(ChequeTask chequeTask, bool IsPaymentTypeFastReplacement)
        {
            _log.StartMethod();
            var prepaymentSum = chequeTask.PrepaymentSum;

            string guestName = string.Empty;
            var SalesToProcess = chequeTask.Sales;

            if (NeedPrintGuestName)
            {
                // Sorting by guest name keeps each guest's sales next to each other in print
                // order.
                SalesToProcess = chequeTask.Sales.OrderBy(x => x.GuestName).ToList();
            }

            foreach (var sale in SalesToProcess)
            {
                _log.DebugInfo("sale", sale);
                // A sale that fails validation cancels the receipt and aborts the whole cheque
                // with the unknown tax rate message.
                if (!sale.ValidateSale(IsPaymentTypeFastReplacement))
                {
                    PluginContext.Log.Debug(
                        $"{MethodBase.GetCurrentMethod().Name} {DeviceId} ({DeviceName}):: TaxId not configured for position {sale.Name}");
                    ExecuteReceipt.ReceiptCancel(_fP);
                    throw new PaymentActionFailedException(Resource.UnknownTaxRateString);
                }

                // The tax group is resolved by the cheque, with "Б" as the default.
                string taxGroup = chequeTask.GetTaxGroup("Б", sale);
                string price = SalesHelper.DecimalToFormattedStrings(sale.Price, "F2");
                string quantity = SalesHelper.DecimalToFormattedStrings(sale.Amount, "F3");
                
                if (NeedPrintGuestName)
                {
                    PrintGuestName(guestName, sale);
         
                    // The current guest name is remembered so that PrintGuestName sees the
                    // previous guest on the next sale.
                    guestName = sale.GuestName;
                }

                // A sale with a null sum is printed as 0.
                PrintReceiptLine(sale.Name, sale.Sum ?? 0, sale.DiscountSum, sale.IncreaseSum, taxGroup, price, quantity, ref prepaymentSum);
            }

            _log.FinishMethod();
        }

        #endregion
    }
}
